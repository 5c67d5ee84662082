/*
 * Gives view models always-true CanExecute overloads to use as command predicates. It also gives
 * back and next page commands that call overridable hooks; the hooks do nothing and report
 * executable unless a subclass overrides them.
 */
using System.Windows.Input;

namespace SetupLib.Mvvm
{
    public class BaseCommand : ObservableObject
    {

        public bool CanExecute()
        {
            return true;
        }

        public bool CanExecute(object obj)
        {
            return true;
        }

        public bool CanExecute(bool obj)
        {
            return true;
        }

        public virtual void BackPreUPageExecute()
        {
        }

        public virtual bool CanBackPreUPageExecute()
        {
            return true;
        }

        /// <summary>
        /// A new RelayCommand on each read, bound to the virtual hooks, so overrides in a derived
        /// model take effect.
        /// </summary>
        public ICommand CmmdBackPreUPage
        {
            get
            {
                return new RelayCommand(BackPreUPageExecute, CanBackPreUPageExecute);
            }
        }


        public virtual void GoNextUPageExecute()
        {
        }

        public virtual bool CanGoNextUPageExecute()
        {
            return true;
        }

        public ICommand CmmdGoNextUPage
        {
            get
            {
                return new RelayCommand(GoNextUPageExecute, CanGoNextUPageExecute);
            }
        }
    }
}
