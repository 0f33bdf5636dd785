/*
 * Tracks session state for the whole application by reacting to aggregator events: which
 * instructor is logged in, how many login attempts have happened, and whether the main window has
 * appeared. Handlers are wired only when the container injects EventAggregator, so no state
 * changes before that injection. Each handler writes a private setter, and the setters raise
 * change notifications through UpdateProperty. CurrentUser also re-announces the derived
 * CurrentUserId and IsLoggedIn.
 */
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.MVVM;
using Microsoft.Practices.Unity;
using System;
using System.Linq.Expressions;
using Dorleria.Toolkit.Patterns.EventAggregator;
using NetExam.Events;

namespace NetExam
{
    internal class AppContextViewModel : ViewModelBase
    {
        private IEventAggregator _eventAggregator;
        [Dependency]
        public IEventAggregator EventAggregator
        {
            get => _eventAggregator;
            set
            {
                // A new aggregator first has all four handlers detached from the old one and then
                // attached to itself, so no handler stays on a replaced aggregator. Assigning the
                // same instance again is ignored, which avoids subscribing twice.
                if (_eventAggregator != value)
                {
                    _eventAggregator.Do(x =>
                    {
                        x.GetEvent<UserLoggedInEvent>().Unsubscribe(OnLoggedIn);
                        x.GetEvent<UserLoggedOutEvent>().Unsubscribe(OnLoggedOut);
                        x.GetEvent<UserLoginFailedEvent>().Unsubscribe(OnLoginFailed);
                        x.GetEvent<MainWindowShownEvent>().Unsubscribe(OnMainWindowShown);
                    });
                    _eventAggregator = value;
                    _eventAggregator.Do(x =>
                    {
                        x.GetEvent<UserLoggedInEvent>().Subscribe(OnLoggedIn);
                        x.GetEvent<UserLoggedOutEvent>().Subscribe(OnLoggedOut);
                        x.GetEvent<UserLoginFailedEvent>().Subscribe(OnLoginFailed);
                        x.GetEvent<MainWindowShownEvent>().Subscribe(OnMainWindowShown);
                    });
                }
            }
        }

        private void OnMainWindowShown()
        {
            IsMainWindowShown = true;
        }

        /// <summary>
        /// Counts each failed attempt; the user name carried by the event is not used.
        /// </summary>
        private void OnLoginFailed(string user)
        {
            LoginAttemptCount++;
        }

        private void OnLoggedOut()
        {
            CurrentUser = null;
        }

        private void OnLoggedIn(Instructor x)
        {
            CurrentUser = x;
        }

        private bool _mainWindowShown;
        public bool IsMainWindowShown
        {
            get { return _mainWindowShown; }
            private set { UpdateProperty(() => IsMainWindowShown, ref _mainWindowShown, value); }
        }

		public bool IsLoggedIn => CurrentUser != null;

        private Instructor _currentUser;
        public Instructor CurrentUser
        {
            get { return _currentUser; }
            private set
            {
                UpdateProperty(() => CurrentUser, 
                               ref _currentUser, 
                               value, 
                               () =>
                                {
                                    // Logging out resets the counter, while a login adds one more
                                    // attempt, so two failures followed by a success leave 3.
                                    // CurrentUserId and IsLoggedIn have no backing field, so their
                                    // change is announced here along with CurrentUser.
                                    if (value == null) LoginAttemptCount = 0; else LoginAttemptCount++;
                                    OnPropertyChanged(() => CurrentUserId, () => IsLoggedIn);
                                });
            }
        }
      
        private int _loginAttemptCount;
        public int LoginAttemptCount
        {
            get { return _loginAttemptCount; }
            private set { UpdateProperty(() => LoginAttemptCount, ref _loginAttemptCount, value); }
        }

        /// <summary>
        /// Read from the backing field through Return, taking the logged-in instructor's Id.
        /// </summary>
        public Guid CurrentUserId => _currentUser.Return(x => x.Id);
    }
}
