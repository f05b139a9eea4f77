/*
 * Holds the panel list and a current index for a bound view. Setting CurIdx raises change notices
 * for both CurIdx and SelectUserControl, so the shown panel follows every index change.
 */
using IRIS.Model;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace IRIS.View.IrisO2View.MarketingView
{
  public class ModelViewMarketing : Notifier
  {
    
    public ObservableCollection<UserControl> listUserControls = new ObservableCollection<UserControl>();

    private int CurIdx_ = 1;
    public int CurIdx {
      get
      {
        return CurIdx_;
      }
      set
      {
        CurIdx_ = value;
        NotifyPropertyChangedNew("CurIdx");
        NotifyPropertyChangedNew("SelectUserControl");
      }
    }
    
    public UserControl SelectUserControl {
      get
      {
        if(listUserControls.Count == 0)
        {
          return null;
        }
        // Returns null only while the list is empty; otherwise it returns the panel at CurIdx.
        return listUserControls[CurIdx];
      } 
      set
      {
        // The assigned value is ignored; the setter only re-raises the notice.
        NotifyPropertyChangedNew("SelectUserControl");
      } 
    }



    public void IncIdx()
    {
      // The index wraps forward: with four panels, 3 becomes (3+1)%4 = 0.
      CurIdx = (CurIdx + 1) % listUserControls.Count;
    }

    public void DecIdx()
    {
      // Count is added first so the operand stays non-negative, because C# % keeps the sign. With
      // four panels, 0 becomes (4+0-1)%4 = 3.
      CurIdx = (listUserControls.Count + CurIdx - 1) % listUserControls.Count;
    }


  }
}
