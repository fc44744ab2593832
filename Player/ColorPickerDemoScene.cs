// The colour picker demo scene: a camera, a cube and a particle system, each recoloured by its
// own picker; DrawGUIOrderColorPicker draws the pickers in their order; the demo's labels.
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// Each target gets its own recolouring component first. Each picker is then given that
        /// target as its receiver.
        /// </summary>
        public static void BuildColorPickerDemo()
        {
            var camera = MainCamera("Main Camera", new Vector3(0, 10, 0), new Vector3(90, 0, 0));
            camera.backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
            camera.gameObject.AddComponent<CameraBgColor>();

            var cube = Cube("Cube", Vector3.zero, Vector3.one);
            // This assigns the loaded asset itself, so any recolouring of sharedMaterial changes
            // the asset for every renderer that uses it.
            cube.GetComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Materials/Cube");
            cube.AddComponent<ObjectColor>();

            var particles = new GameObject("Particle System");
            particles.transform.position = new Vector3(3, 0, 0);
            particles.AddComponent<ParticleSystem>();
            var particleMaterial = Resources.Load<Material>("Materials/Particle");
            // The tint is set on the loaded asset before it is handed to the renderer. It starts
            // at half grey with half alpha.
            particleMaterial.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
            particles.AddComponent<ParticleSystemRenderer>().sharedMaterial = particleMaterial;
            particles.AddComponent<PSColor>();

            // Draw orders 1 to 3 put the camera's picker first and the particle system's picker
            // last.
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
