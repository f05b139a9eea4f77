/*
 * Pairs one sign with its display name and index for a checklist, and raises a change notification
 * on every assignment to isChecked.
 */
using IRIS.Model;
using System;

namespace IRIS.ModelView
{
    public class PoDoCheckedModel : Notifier
    {
        public M4_PoSign po;
        public string Name;
        public int Index;
        private bool isChecked_;
        public bool isChecked
        {
            get
            {
                return isChecked_;
            }
            set
            {
                isChecked_ = value;
                NotifyPropertyChanged();
            }

        }
    }
}
