/*
 * Switches between menu screens, each an IView, with one current view and a stack of views to
 * return to. Moving forward pushes the view being left; OpenPreviousView pops one without pushing,
 * and opening the main menu empties the stack.
 */
using System.Collections.Generic;
using Snake.Setting;
using UnityEngine;

namespace Snake.Managers
{
    /// <summary>
    /// Keeps one menu view open at a time and the views it came from, for the back buttons.
    /// </summary>
    public class ViewsManager : MonoBehaviour
    {
        [SerializeField] private MainMenuViewController mainMenu;
        [SerializeField] private SettingsViewController settingsView;
        [SerializeField] private UserNameViewController userNameView;
        [SerializeField] private StoreViewController storeView;
        [SerializeField] private CoinsStoreViewController coinsStoreView;
        [SerializeField] private WaitingViewController waitingView;
        [SerializeField] private PopUpController popUp;

        public MainMenuViewController MainMenu => mainMenu;
        public SettingsViewController SettingsView => settingsView;
        public WaitingViewController WaitingView => waitingView;
        public PopUpController PopUp => popUp;

        /// <summary>
        /// Null before the first view opens and after CloseCurrentView.
        /// </summary>
        private IView currentView;
        private readonly Stack<IView> history = new Stack<IView>();

        public void OpenMainMenuView() => OpenDefaultView();

        /// <summary>
        /// The main menu is the root: opening it forgets the views before it.
        /// </summary>
        public void OpenDefaultView()
        {
            // Cleared first, so a back press from the main menu has nothing to return to but the
            // main menu itself.
            history.Clear();
            Open(mainMenu, false);
        }

        public void OpenStoreView() => Open(storeView, true);
        public void OpenCoinsStoreView() => Open(coinsStoreView, true);
        public void OpenSettingsView() => Open(settingsView, true);
        public void OpenUserNameView() => Open(userNameView, true);
        public void OpenWaitingView() => Open(waitingView, true);

        public void OpenPreviousView()
        {
            // An empty stack falls back to the main menu instead of doing nothing.
            if (history.Count == 0)
            {
                OpenDefaultView();
                return;
            }
            // Example: main menu, then store, then coins store leaves the stack as main, store;
            // back opens the store, back again opens the main menu.
            Open(history.Pop(), false);
        }

        public void CloseCurrentView()
        {
            currentView?.Close();
            // With no current view, the next Open pushes nothing to the stack.
            currentView = null;
        }

        private void Open(IView view, bool keepHistory)
        {
            // Reopening the view that is already current neither closes it nor pushes it, so it is
            // only opened again.
            if (currentView != null && currentView != view)
            {
                // Without keepHistory the view being left is dropped, which is how back steps
                // avoid pushing where they came from.
                if (keepHistory) history.Push(currentView);
                currentView.Close();
            }
            currentView = view;
            view.Open();
        }
    }
}
