/*
 * View-model base whose Back and GoNext commands wrap paired execute and can-execute methods. Only
 * the GoNext pair is virtual, so derived pages can override it. Back and both CanExecute overloads
 * always allow execution.
 */
using SetupLib.Mvvm;
using System.Windows.Input;

namespace SetupLib
{
    public class BaseCommand : ObservableObject
    {
        public bool CanExecute() => true;

        public bool CanExecute(object obj) => true;

        #region CmmdBack

        public void BackExecute()
        {
        }

        public bool CanBackExecute() => true;

        public ICommand CmmdBack => new RelayCommand(BackExecute, CanBackExecute);
        #endregion

        #region CmmdGoNext

        public virtual void GoNextExecute()
        {
        }

        public virtual bool CanGoNextExecute() => true;

        public ICommand CmmdGoNext => new RelayCommand(GoNextExecute, CanGoNextExecute);
        #endregion
    }
}
