/*
 * Code-behind for a firmware update screen that drives an UpdateModelView taken from its
 * DataContext. As on the settings screen, showing the control starts a background
 * UpdateCurrentModel task, and hiding it cancels that task's token. The update button runs
 * UpdateFiles after a password check, or calls offlineUpdateSucc in offline mode. Ctrl-clicks on
 * labels and check boxes select or toggle the first two files.
 */
using IRIS.ModelView.IrisNinja;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace IRIS.View.IrisNinjaView
{
    public partial class UpdateView : UserControl
    {
        UpdateModelView modelView;
        Task UpdateDataTask_;
        CancellationTokenSource UpdateDataTask_CancelSource;

        public UpdateView()
        {
            InitializeComponent();
            modelView = (UpdateModelView)DataContext;
            modelView.userControl = this;
            IsVisibleChanged += delegate (object s, DependencyPropertyChangedEventArgs e)
            {
                if ((bool)e.NewValue) // Visible
                {
                    // A new source each time the control becomes visible, since a cancelled one
                    // cannot be reused.
                    UpdateDataTask_CancelSource = new CancellationTokenSource();
                    UpdateDataTask_ = new Task(delegate ()
                    { modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token); });
                    UpdateDataTask_.Start();
                }
                else
                {
                    if (UpdateDataTask_ != null)
                    {
                        UpdateDataTask_CancelSource.Cancel();
                    }
                }
            };
        }



        private void ButtonUpateHardware(object sender, RoutedEventArgs e)
        {
            // Offline mode returns before the password check, so no password is asked for and
            // UpdateFiles is not called.
            if (ModelView.BaseModelView.IsOffline)
            {
                modelView.offlineUpdateSucc();
                return;
            }
            if (!modelView.checkedPass())
            {
                return;
            }
            modelView.UpdateFiles();
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a click made while Ctrl is held acts; a plain click leaves the file selection
            // unchanged. Index 0 is the first entry of the model's Files.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                modelView.SelectFileForUpdate(0);
        }

        private void TextBlock_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                modelView.SelectFileForUpdate(1);
        }

        private void CheckBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A Ctrl-click flips IsNeedUpdate on the model's first file, so Files must hold at
            // least one entry (two for the handler below).
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                modelView.Files[0].IsNeedUpdate = !modelView.Files[0].IsNeedUpdate;
        }

        private void CheckBox_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                modelView.Files[1].IsNeedUpdate = !modelView.Files[1].IsNeedUpdate;
        }
    }
}
