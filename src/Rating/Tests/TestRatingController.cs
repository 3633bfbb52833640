/*
 * Debug screen for the rating controller. Buttons add one point to a chosen rating type or request
 * the leaderboard of the type picked in a dropdown. The response is stored by a callback and
 * turned into text on the next Update.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rating.Tests
{
    public class TestRatingController : MonoBehaviour
    {
        [SerializeField]
        private Text _txtField;
        [SerializeField]
        private Dropdown _ratingType = null;
        [SerializeField]
        private RatingController _controller = null;

        private GetRatingInfo[] _ratingViews;
        /// <summary>
        /// Set by the load callback and cleared in Update, so the text is rebuilt once per
        /// response.
        /// </summary>
        private bool _isLoaded;
        public void Btn_vipClick()
        {
            _controller.ApplyValue(RatingType.VIP);
        }
        public void Btn_survivalClick()
        {
            _controller.ApplyValue(RatingType.SURVIVAL);
        }
        public void Btn_huntersClick()
        {
            _controller.ApplyValue(RatingType.HUNTERS);
        }
        public void Btn_resourceClick()
        {
            _controller.ApplyValue(RatingType.RESOURCE);
        }
        public void Btn_loadRating()
        {
            LoadRating();
        }

        private void LoadRating()
        {
            // Dropdown index 0 maps to enum value 1, index 1 to 2, and so on. The option order
            // must match the RatingType values.
            int val = _ratingType.value + 1;
            RatingType type = (RatingType)val;
            _controller.LoadRating(type, OnLoadHandler);
        }

        private void OnLoadHandler(GetRatingInfo[] views)
        {
            _isLoaded = true;
            _ratingViews = views;
        }

        void Update()
        {
            if (_isLoaded)
            {
                _isLoaded = false;
                UpdateRatingText();
            }
        }
        /// <summary>
        /// Builds one line per entry with user name, type and score. A null response leaves the
        /// previous text shown.
        /// </summary>
        private void UpdateRatingText()
        {
            string txt = string.Empty;
            if (_ratingViews == null)
                return;
            foreach (GetRatingInfo view in _ratingViews)
            {
                txt += string.Format("user:{0},scoreType:{1},score:{2}\n",
                    view.userName, (RatingType)view.scoreType, view.score
                    );
            }
            _txtField.text = txt;
        }
    }
}
