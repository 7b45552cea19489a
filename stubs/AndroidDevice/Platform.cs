// Stand-in for Xamarin.Forms.Platform.Android's Platform and NavigationPageRenderer (which pages
// are on screen, OnAppearing/OnDisappearing as they come and go, the modal stack, the hardware
// back button), its PopupManager (alerts and action sheets as dialogs the person answers), and
// Rg.Plugins.Popup's Android host (popups drawn over the page).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidDevice
{
    /// <summary>A dialog waiting for the person: an alert, an action sheet, the gallery.</summary>
    sealed class Question
    {
        public string Text;
        /// <summary>The buttons; null when any text answers it.</summary>
        public string[] Buttons;
        /// <summary>Takes the answer; false keeps the dialog open.</summary>
        public Func<string, bool> Answer;
        /// <summary>The back button.</summary>
        public Action Cancel;
    }

    sealed class Platform : INavigation
    {
        readonly Phone phone;
        readonly List<Page> modals = new List<Page>();
        readonly HashSet<NavigationPage> hooked = new HashSet<NavigationPage>();
        Application app;

        public Platform(Phone phone) => this.phone = phone;

        /// <summary>The page on screen (under any popups).</summary>
        public Page Shown { get; private set; }
        public List<Question> Questions { get; } = new List<Question>();
        public bool IsModal => modals.Count > 0;

        public void Load(Application application)
        {
            app = application;
            app.NavigationProxy.Inner = this;
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    modals.Clear();
                    Refresh();
                }
            };
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) => Ask(new Question
            {
                Text = "[alert] " + (a.Title != null ? a.Title + ": " : "") + a.Message,
                Buttons = a.Accept != null ? new[] { a.Accept, a.Cancel } : new[] { a.Cancel },
                Answer = b => { a.SetResult(a.Accept != null && b == a.Accept); return true; },
                Cancel = () => a.SetResult(false)
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) => Ask(new Question
            {
                Text = "[action sheet] " + a.Title,
                Buttons = a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToArray(),
                Answer = b => { a.SetResult(b); return true; },
                Cancel = () => a.SetResult(null)
            }));
            app.SendStart();
            Refresh();
        }

        public void Unload()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            PopupNavigation.Instance.Pushing -= OnPopupPushing;
        }

        public void Ask(Question question)
        {
            Questions.Add(question);
            phone.Print(question.Text + (question.Buttons == null ? "" : "  " + string.Concat(question.Buttons.Select(b => "[" + b + "] "))).TrimEnd());
        }

        // Rg.Plugins.Popup's host: the popup is attached over the current page and rendered.
        public void HostPopups() => PopupNavigation.Instance.Pushing += OnPopupPushing;

        void OnPopupPushing(object sender, PopupPage popup)
        {
            popup.Parent = app.MainPage;
            popup.IsPlatformEnabled = true;
        }

        /// <summary>Makes the shown page match the navigation state: the top modal or MainPage,
        /// down through navigation pages; the page leaving disappears, the new one appears.</summary>
        void Refresh()
        {
            var top = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            if (top == null)
                return;
            Enable(top);
            var leaf = top;
            while (leaf is NavigationPage nav && nav.CurrentPage != null)
                leaf = nav.CurrentPage;
            if (leaf == Shown)
                return;
            var old = Shown;
            phone.Leaving(old);
            Shown = leaf;
            old?.SendDisappearing();
            leaf.SendAppearing();
        }

        void Enable(Page page)
        {
            page.IsPlatformEnabled = true;
            if (!(page is NavigationPage nav))
                return;
            foreach (var p in nav.Navigation.NavigationStack)
                p.IsPlatformEnabled = true;
            if (!hooked.Add(nav))
                return;
            nav.PushRequested += (s, e) => { e.Task = Task.FromResult(true); Refresh(); };
            nav.PopRequested += (s, e) => e.Task = Task.FromResult(true);
            nav.Popped += (s, e) => Refresh();
            nav.PopToRootRequested += (s, e) => { e.Task = Task.FromResult(true); Refresh(); };
            nav.InsertPageBeforeRequested += (s, e) => e.Page.IsPlatformEnabled = true;
        }

        /// <summary>The hardware back button; false when nothing handled it (the app leaves).</summary>
        public bool Back()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                if (!popups[popups.Count - 1].SendBackButtonPressed())
                    _ = PopupNavigation.Instance.PopAsync();
                return true;
            }
            return (modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage).SendBackButtonPressed();
        }

        // The platform's own navigation: the modal stack. Pushing without a NavigationPage is not
        // supported on Android.
        public IReadOnlyList<Page> ModalStack => modals;
        public IReadOnlyList<Page> NavigationStack => Array.Empty<Page>();

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            modals.Add(page);
            Refresh();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            var page = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            Refresh();
            return Task.FromResult(page);
        }

        static InvalidOperationException Global(string what) =>
            new InvalidOperationException(what + " is not supported globally on Android, please use a NavigationPage.");

        public void InsertPageBefore(Page page, Page before) => throw Global("InsertPageBefore");
        public Task<Page> PopAsync() => throw Global("PopAsync");
        public Task<Page> PopAsync(bool animated) => throw Global("PopAsync");
        public Task PopToRootAsync() => throw Global("PopToRootAsync");
        public Task PopToRootAsync(bool animated) => throw Global("PopToRootAsync");
        public Task PushAsync(Page page) => throw Global("PushAsync");
        public Task PushAsync(Page page, bool animated) => throw Global("PushAsync");
        public void RemovePage(Page page) => throw Global("RemovePage");
    }
}
