/*
 * Subscribes to the comic view's start, slide change, skip and complete events when constructed.
 * Each event is reported twice: as a DevToDev custom event and through the base listener's
 * TrackEvent. Dispose removes the same four handlers. Until it is called, the view keeps the
 * listener reachable and reporting.
 */
using System;
using DevToDev;
using GameUI.Comics;

namespace Comics.Analytic
{
    /// <summary>
    /// Reports what the player does with a comic to DevToDev and Google Analytics: start, page turns, skip and completion.
    /// </summary>
    public class ComicsAnalyticListener : global::Analytics.AbstractListener, IDisposable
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
            DevToDev.Analytics.CustomEvent("Comics start");
            TrackEvent("Comics", "Start");
        }

        /// <summary>
        /// The navigation kind and the new slide index go into the DevToDev parameters, and are
        /// also passed as TrackEvent's third and fourth arguments.
        /// </summary>
        private void OnSkipSlideHandler(ComicsUIView.NavigationType navigation, int slide)
        {
            CustomEventParams parameters = new CustomEventParams();
            parameters.AddParam("navigation", navigation.ToString());
            parameters.AddParam("slide", slide);
            DevToDev.Analytics.CustomEvent("Comics slide changed", parameters);
            TrackEvent("Comics", "Slide changed", navigation.ToString(), slide);
        }

        /// <summary>
        /// Reads the view's current slide at the moment of skipping, so the report gives where the
        /// player left off. TrackEvent gets an empty third argument.
        /// </summary>
        private void OnSkipHandler()
        {
            CustomEventParams parameters = new CustomEventParams();
            parameters.AddParam("slide", _view.CurrentSlideID);
            DevToDev.Analytics.CustomEvent("Comics skip", parameters);
            TrackEvent("Comics", "Skip", "", _view.CurrentSlideID);
        }

        private void OnCompleteHandler()
        {
            DevToDev.Analytics.CustomEvent("Comics complete");
            TrackEvent("Comics", "Complete");
        }
    }
}
