/*
 * Builds app-wide data at construction: a new localization set and two blendshape sets loaded from
 * JSON text assets under Resources/BlendShapes.
 */
using System.IO;
using System.Timers;
using System.Xml.Schema;
using System.Xml.Serialization;
using SYDENOR.CSV;
using SYDENOR.Localization;
using SYDENOR.VTS.Avatars;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class VTSApplicationData
    {
        public LocalizationData Localization { get; set; }
        public BlendshapesData BlendShapesData_1_9 { get; private set; }
        public BlendshapesData BlendShapesData_2_0 { get; private set; }

        public VTSApplicationData()
        {
            Localization = new LocalizationData();
            BlendShapesData_1_9 = LoadFromJSON("AvatarBlendShapes");
            BlendShapesData_2_0 = LoadFromJSON("AvatarBlendShapes_2-0");
        }

        private BlendshapesData LoadFromJSON(string file)
        {
            // The asset must exist, since its text is read without a null check.
            TextAsset t = (TextAsset)Resources.Load("BlendShapes/" + file);
            BlendshapesData data = new BlendshapesData();
            data.Create(DataFactory.CreateFromJson(t.text));
            return data;
        }
    }
}
