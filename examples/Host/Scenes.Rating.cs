// The rating test screen (Rating/Tests, a developer's scene): a button per rating type that counts a point, the type to load, the load button and the list.
using System;
using Rating;
using Rating.Tests;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The name the scene is registered under; it is public so other code can load the scene by
        /// the same string.
        /// </summary>
        public const string RatingTest = "RatingTest";

        static partial void RegisterRating()
        {
            Engine.RegisterScene(RatingTest, () =>
            {
                // Verify and NetworkController are created here as they are in the first scene,
                // alongside the rating objects.
                new GameObject("Verify", typeof(Verify));
                new GameObject("NetworkController", typeof(NetworkController));
                // The RatingController sits on its own object and is handed to the test component
                // as _controller.
                var controller = new GameObject("RatingController").AddComponent<RatingController>();
                var canvas = new GameObject("RatingTest", typeof(Canvas));
                var test = canvas.AddComponent<TestRatingController>();
                Set(test, "_controller", controller);
                var type = Child(canvas, "Type").AddComponent<Dropdown>();
                // Enum.GetValues returns the values sorted by their underlying number, so the
                // dropdown options follow that order.
                foreach (RatingType t in Enum.GetValues(typeof(RatingType))) type.options.Add(new Dropdown.OptionData(t.ToString()));
                Set(test, "_ratingType", type);
                // Each button gets a Text child with its caption and calls one handler of the test
                // component.
                MakeButton(canvas, "Vip", "VIP", test.Btn_vipClick);
                MakeButton(canvas, "Survival", "Survival", test.Btn_survivalClick);
                MakeButton(canvas, "Hunters", "Hunters", test.Btn_huntersClick);
                MakeButton(canvas, "Resource", "Resource", test.Btn_resourceClick);
                MakeButton(canvas, "Load", "Load rating", test.Btn_loadRating);
                Set(test, "_txtField", MakeLabel(canvas, "Ratings", ""));
            });
        }
    }
}
