// Stand-in for the Unity engine (UnityEngine.LayerMask): layer bit masks and the project's layer names.
// Layer names start as the engine's defaults (0 Default, 1 TransparentFX, 2 Ignore Raycast, 4 Water, 5 UI);
// the player names its own layers with LayerMask.SetLayerName(layer, name) (project settings: kept across Engine.Reset).
namespace UnityEngine
{
    public static class LayerMask
    {
        private static readonly string[] names = NewNames();

        private static string[] NewNames()
        {
            string[] n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            return n;
        }

        /// Stand-in hook: names a layer (0..31), as the project's tag and layer settings would.
        public static void SetLayerName(int layer, string name) { names[layer] = name; }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
                if (names[i] != null && names[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}
