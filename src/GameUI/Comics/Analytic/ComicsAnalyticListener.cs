using System;
using DevToDev;
using GameUI.Comics;

namespace Comics.Analytic
{
    /// <summary>
    /// Reports what the player does with a comic to DevToDev: start, page turns, skip and completion.
    /// </summary>
    public class ComicsAnalyticListener : IDisposable
    {
        private readonly ComicsUIView _view;

        public ComicsAnalyticListener(ComicsUIView view)
        {
            _view = view;
            _view.OnStart += OnStartHandler;
            _view.OnSkipSlide += OnSkipSlideHandler;
            _view.OnSkip += OnSkipHandler;
            _view.OnComplete += OnCompleteHandler;
        }

        public void Dispose()
        {
            _view.OnStart -= OnStartHandler;
            _view.OnSkipSlide -= OnSkipSlideHandler;
            _view.OnSkip -= OnSkipHandler;
            _view.OnComplete -= OnCompleteHandler;
        }

        private void OnStartHandler()
        {
            Analytics.CustomEvent("Comics start");
        }

        private void OnSkipSlideHandler(ComicsUIView.NavigationType navigation, int slide)
        {
            CustomEventParams parameters = new CustomEventParams();
            parameters.AddParam("navigation", navigation.ToString());
            parameters.AddParam("slide", slide);
            Analytics.CustomEvent("Comics slide changed", parameters);
        }

        private void OnSkipHandler()
        {
            CustomEventParams parameters = new CustomEventParams();
            parameters.AddParam("slide", _view.CurrentSlideID);
            Analytics.CustomEvent("Comics skip", parameters);
        }

        private void OnCompleteHandler()
        {
            Analytics.CustomEvent("Comics complete");
        }
    }
}
