// The UI block test scene: a click logs the object hit, unless the pointer is over the panel
// tagged BlockUI. The cube spans screen (-5..5, -5..5); the panel covers (2..4, 2..4) of it.
using UIBlockTest;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        public static void BuildUIBlockTest()
        {
            MainCamera("Main Camera", new Vector3(0, 10, 0), new Vector3(90, 0, 0));
            Cube("Cube", Vector3.zero, new Vector3(10, 1, 10));
            var eventSystem = MakeEventSystem();

            var canvas = MakeCanvas("Canvas");
            var panel = Panel("Panel", canvas.transform, 3, 3, 2, 2);
            panel.tag = Constants.BLOCK_TAG;

            var testMain = new GameObject("UIBlockTestMain").AddComponent<UIBlockTestMain>();
            testMain.eventSystem = eventSystem;
            testMain.graphicRaycaster = canvas.GetComponent<UnityEngine.UI.GraphicRaycaster>();
            new GameObject("InputController").AddComponent<InputController>();
        }
    }
}
