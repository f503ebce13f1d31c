/*
 * One open action for the user: its kind, its Details as sent by the server, and the display
 * fields the app fills in from them. IsSelected tells listeners when it changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TALBEVIA.ActionCenter.Entities.Enums;

namespace TALBEVIA.ActionCenter.Entities
{
    public class ActionItem : INotifyPropertyChanged
    {
        private bool _isSelected;

        public string InstanceId { get; set; }
        public ActionItemType ActionType { get; set; }
        public string ActionTypeStr { get; set; }
        public string Description { get; set; }
        public string Property { get; set; }
        public string PropertyStr { get; set; }
        public Dictionary<string, object> Details { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
