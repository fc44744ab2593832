// The title scene: the version text, the start button that opens the game, TitleMain.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// TitleMain and LoadMain sit on the same object. The Start button calls that LoadMain's
        /// GoToMain.
        /// </summary>
        public static void BuildTitle()
        {
            var title = new GameObject("Title");
            title.AddComponent<TitleMain>();
            var loadMain = title.AddComponent<LoadMain>();

            // A rotation of 90 degrees about x, from a height of 10, makes the camera look
            // straight down.
            MainCamera("Main Camera", new Vector3(0, 10, 0), new Vector3(90, 0, 0));
            MakeEventSystem();

            var canvas = MakeCanvas("Canvas").transform;
            var version = Label("Version", canvas, 1800, 40, 200, 40, "");
            // The label begins with no text, and Version receives it as Ver.
            version.gameObject.AddComponent<Version>().Ver = version;
            MakeButton("Start", canvas, 960, 400, 240, 60, "Start", loadMain.GoToMain);
        }
    }
}
