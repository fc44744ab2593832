// The colour picker demo scene: a camera, a cube and a particle system, each recoloured by its
// own picker; DrawGUIOrderColorPicker draws the pickers in their order; the demo's labels.
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        public static void BuildColorPickerDemo()
        {
            var camera = MainCamera("Main Camera", new Vector3(0, 10, 0), new Vector3(90, 0, 0));
            camera.gameObject.AddComponent<CameraBgColor>();

            var cube = Cube("Cube", Vector3.zero, Vector3.one);
            cube.GetComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Materials/Cube");
            cube.AddComponent<ObjectColor>();

            var particles = new GameObject("Particle System");
            particles.transform.position = new Vector3(3, 0, 0);
            particles.AddComponent<ParticleSystem>();
            particles.AddComponent<ParticleSystemRenderer>().sharedMaterial = Resources.Load<Material>("Materials/Particle");
            particles.AddComponent<PSColor>();

            Picker("CameraPicker", camera.gameObject, 1);
            Picker("CubePicker", cube, 2);
            Picker("ParticlePicker", particles, 3);

            new GameObject("DrawGUIOrderColorPicker").AddComponent<DrawGUIOrderColorPicker>();
            new GameObject("DemoGUI").AddComponent<DemoGUI_ColorPickerDemo>();
        }

        static ColorPicker Picker(string name, GameObject receiver, int drawOrder)
        {
            var picker = new GameObject(name).AddComponent<ColorPicker>();
            picker.receiver = receiver;
            picker.drawOrder = drawOrder;
            return picker;
        }
    }
}
