/*
 * Holds an avatar's named expressions, each a set of blend shape weights, in a list bound to the
 * stored "ExpressionList" data. CompleteWithDefaultMapping fills in a built-in set of expression
 * names for the given base model. V2018 maps each name to one or two "PH_" shapes; every other
 * model maps names to several mouth, lip, jaw and tongue shapes. Only names missing from the list
 * are added, so stored or edited expressions keep their values. All lookups go by exact name
 * through GetExpression.
 */
using System.Collections.Generic;

namespace SYDENOR.VTS.Avatars
{
    public class BlendshapesData : DataObject
    {
        public ObservableList<BlendshapesExpression> ExpressionList { get; private set; }

        /// <summary>
        /// Looked up on every access rather than cached, so adding or renaming a "Neutral" entry
        /// takes effect at once.
        /// </summary>
        public BlendshapesExpression NeutralExpression => GetExpression("Neutral");

        public BlendshapesData()
        {
            ExpressionList = new ObservableList<BlendshapesExpression>();
        }

        protected override void Create(bool isNew)
        {
            // Connects the in-memory list to the stored list under "ExpressionList", which is
            // created if it is missing.
            Data.GetOrCreateList("ExpressionList").Bind(ExpressionList);
        }

        public void CompleteWithDefaultMapping(EBaseModel model)
        {
            // Only V2018 gets the single-shape table; every other model value falls through to the
            // multi-shape table.
            if (model == EBaseModel.V2018)
            {
                GenerateBlendshapeMappingForGen3();
            }
            else
            {
                GenerateBlendshapeMappingForGen2();
            }
        }

        private void GenerateBlendshapeMappingForGen2()
        {
            // Every value in these tables lies between 0 and 100, and each table lists only the
            // shapes its expression moves.
            string key = "AI";
            // AI and aa share most values, but only aa also sets LowerLipDown_Right.
            Dictionary<string, int> values = new Dictionary<string, int>() { { "LowerLipDown_Left", 50 }, { "MouthDown", 39 }, { "MouthNarrow_Left", 36 }, { "MouthNarrow_Right", 38 }, { "MouthOpen", 23 }, { "Smile_Left", 68 }, { "Smile_Right", 66 }, { "TongueUp", 20 } };
            AddExpressionIfNew(key, values);

            key = "O";
            // O and oh carry the same table as separate copies, so editing one leaves the other
            // unchanged.
            values = new Dictionary<string, int>() { { "MouthDown", 24 }, { "MouthNarrow_Left", 82 }, { "MouthNarrow_Right", 82 }, { "MouthOpen", 20 } };
            AddExpressionIfNew(key, values);

            key = "E";
            // E and EE are identical copies in the same way.
            values = new Dictionary<string, int>() { { "MouthDown", 54 }, { "MouthNarrow_Left", 38 }, { "MouthNarrow_Right", 38 }, { "MouthOpen", 20 }, { "Smile_Left", 44 }, { "Smile_Right", 44 }, { "TongueUp", 30 }, { "UpperLipIn", 30 }, { "UpperLipUp_Left", 20 }, { "UpperLipUp_Right", 20 } };
            AddExpressionIfNew(key, values);

            key = "U";
            values = new Dictionary<string, int>() { { "MouthDown", 23 }, { "MouthNarrow_Left", 100 }, { "MouthNarrow_Right", 100 }, { "MouthOpen", 26 }, { "UpperLipIn", 100 } };
            AddExpressionIfNew(key, values);

            key = "MBP";
            // PP repeats this table and FF repeats FV's, each as its own dictionary.
            values = new Dictionary<string, int>() { { "LowerLipIn", 80 }, { "MouthDown", 20 }, { "MouthOpen", 2 }, { "Smile_Left", 5 }, { "Smile_Right", 5 }, { "UpperLipIn", 80 }, { "UpperLipUp_Left", 10 }, { "UpperLipUp_Right", 10 } };
            AddExpressionIfNew(key, values);

            key = "FV";
            values = new Dictionary<string, int>() { { "LowerLipIn", 100 }, { "MouthOpen", 25 }, { "MouthDown", 20 }, { "UpperLipUp_Left", 5 }, { "UpperLipUp_Right", 5 }, { "UpperLipIn", 53 } };
            AddExpressionIfNew(key, values);

            key = "WQ";
            // ou matches WQ except for MouthWhistle_NarrowAdjust_Left, which is 33 there and 30
            // here.
            values = new Dictionary<string, int>() { { "LowerLipOut", 30 }, { "MouthNarrow_Left", 100 }, { "MouthNarrow_Right", 100 }, { "MouthOpen", 11 }, { "UpperLipOut", 89 }, { "MouthDown", 40 }, { "MouthWhistle_NarrowAdjust_Right", 33 }, { "MouthWhistle_NarrowAdjust_Left", 30 }, { "UpperLipIn", 69 }, { "LowerLipIn", 70 } };
            AddExpressionIfNew(key, values);

            key = "L";
            // nn and RR repeat this table exactly, and SS differs only in TongueUp 80. TH is FF
            // plus TongueUp 80, and CH is TH plus MouthNarrow 82 on both sides.
            values = new Dictionary<string, int>() { { "Jaw_Down", 15 }, { "MouthNarrow_Left", 30 }, { "MouthNarrow_Right", 30 }, { "MouthOpen", 16 }, { "MouthDown", 35 }, { "TongueUp", 100 }, { "UpperLipOut", 40 }, { "UpperLipUp_Left", 10 }, { "UpperLipUp_Right", 10 }, { "LowerLipIn", 67 }, { "UpperLipIn", 65 } };
            AddExpressionIfNew(key, values);

            key = "etc";
            values = new Dictionary<string, int>() { { "MouthOpen", 14 }, { "MouthDown", 40 }, { "TongueUp", 50 }, { "Smile_Right", 30 }, { "Smile_Left", 30 }, { "UpperLipIn", 30 }, { "UpperLipUp_Left", 20 }, { "UpperLipUp_Right", 20 } };
            AddExpressionIfNew(key, values);

            key = "rest";
            values = new Dictionary<string, int>() { { "Jaw_Down", 10 }, { "MouthDown", 30 }, { "LowerLipOut", 10 }, { "LowerLipDown_Left", 20 }, { "LowerLipDown_Right", 20 }, { "UpperLipUp_Left", 10 }, { "UpperLipUp_Right", 10 } };
            AddExpressionIfNew(key, values);

            key = "sil";
            // sil, DD and kk get empty expressions here: the names exist, but applying them moves
            // no shapes.
            AddExpressionIfNew(key);

            key = "PP";
            values = new Dictionary<string, int>() { { "LowerLipIn", 80 }, { "MouthDown", 20 }, { "MouthOpen", 2 }, { "Smile_Left", 5 }, { "Smile_Right", 5 }, { "UpperLipIn", 80 }, { "UpperLipUp_Left", 10 }, { "UpperLipUp_Right", 10 } };
            AddExpressionIfNew(key, values);

            key = "FF";
            values = new Dictionary<string, int>() { { "LowerLipIn", 100 }, { "MouthOpen", 25 }, { "MouthDown", 20 }, { "UpperLipUp_Left", 5 }, { "UpperLipUp_Right", 5 }, { "UpperLipIn", 53 } };
            AddExpressionIfNew(key, values);

            key = "TH";
            values = new Dictionary<string, int>() { { "LowerLipIn", 100 }, { "MouthOpen", 25 }, { "MouthDown", 20 }, { "UpperLipUp_Left", 5 }, { "UpperLipUp_Right", 5 }, { "UpperLipIn", 53 }, { "TongueUp", 80 } };
            AddExpressionIfNew(key, values);

            key = "DD";
            AddExpressionIfNew(key);

            key = "kk";
            AddExpressionIfNew(key);

            key = "CH";
            values = new Dictionary<string, int>() { { "LowerLipIn", 100 }, { "MouthOpen", 25 }, { "MouthDown", 20 }, { "MouthNarrow_Left", 82 }, { "MouthNarrow_Right", 82 }, { "UpperLipUp_Left", 5 }, { "UpperLipUp_Right", 5 }, { "UpperLipIn", 53 }, { "TongueUp", 80 } };
            AddExpressionIfNew(key, values);

            key = "SS";
            values = new Dictionary<string, int>() { { "Jaw_Down", 15 }, { "MouthNarrow_Left", 30 }, { "MouthNarrow_Right", 30 }, { "MouthOpen", 16 }, { "MouthDown", 35 }, { "TongueUp", 80 }, { "UpperLipOut", 40 }, { "UpperLipUp_Left", 10 }, { "UpperLipUp_Right", 10 }, { "LowerLipIn", 67 }, { "UpperLipIn", 65 } };
            AddExpressionIfNew(key, values);

            key = "nn";
            values = new Dictionary<string, int>() { { "Jaw_Down", 15 }, { "MouthNarrow_Left", 30 }, { "MouthNarrow_Right", 30 }, { "MouthOpen", 16 }, { "MouthDown", 35 }, { "TongueUp", 100 }, { "UpperLipOut", 40 }, { "UpperLipUp_Left", 10 }, { "UpperLipUp_Right", 10 }, { "LowerLipIn", 67 }, { "UpperLipIn", 65 } };
            AddExpressionIfNew(key, values);

            key = "RR";
            values = new Dictionary<string, int>() { { "Jaw_Down", 15 }, { "MouthNarrow_Left", 30 }, { "MouthNarrow_Right", 30 }, { "MouthOpen", 16 }, { "MouthDown", 35 }, { "TongueUp", 100 }, { "UpperLipOut", 40 }, { "UpperLipUp_Left", 10 }, { "UpperLipUp_Right", 10 }, { "LowerLipIn", 67 }, { "UpperLipIn", 65 } };
            AddExpressionIfNew(key, values);

            key = "aa";
            values = new Dictionary<string, int>() { { "LowerLipDown_Left", 50 }, { "LowerLipDown_Right", 50 }, { "MouthDown", 39 }, { "MouthNarrow_Left", 36 }, { "MouthNarrow_Right", 38 }, { "MouthOpen", 23 }, { "Smile_Left", 68 }, { "Smile_Right", 66 }, { "TongueUp", 20 } };
            AddExpressionIfNew(key, values);

            key = "EE";
            values = new Dictionary<string, int>() { { "MouthDown", 54 }, { "MouthNarrow_Left", 38 }, { "MouthNarrow_Right", 38 }, { "MouthOpen", 20 }, { "Smile_Left", 44 }, { "Smile_Right", 44 }, { "TongueUp", 30 }, { "UpperLipIn", 30 }, { "UpperLipUp_Left", 20 }, { "UpperLipUp_Right", 20 } };
            AddExpressionIfNew(key, values);

            key = "ih";
            values = new Dictionary<string, int>() { { "LowerLipDown_Left", 50 }, { "LowerLipDown_Right", 50 }, { "MouthDown", 29 }, { "MouthNarrow_Left", 38 }, { "MouthNarrow_Right", 38 }, { "MouthOpen", 23 }, { "Smile_Left", 66 }, { "Smile_Right", 66 }, { "TongueUp", 20 } };
            AddExpressionIfNew(key, values);

            key = "oh";
            values = new Dictionary<string, int>() { { "MouthDown", 24 }, { "MouthNarrow_Left", 82 }, { "MouthNarrow_Right", 82 }, { "MouthOpen", 20 } };
            AddExpressionIfNew(key, values);

            key = "ou";
            values = new Dictionary<string, int>() { { "LowerLipOut", 30 }, { "MouthNarrow_Left", 100 }, { "MouthNarrow_Right", 100 }, { "MouthOpen", 11 }, { "UpperLipOut", 89 }, { "MouthDown", 40 }, { "MouthWhistle_NarrowAdjust_Right", 33 }, { "MouthWhistle_NarrowAdjust_Left", 33 }, { "UpperLipIn", 69 }, { "LowerLipIn", 70 } };
            AddExpressionIfNew(key, values);
        }

        private void GenerateBlendshapeMappingForGen3()
        {
            // Uses the same names as the other table, mostly mapped to one shape each; AI, O and
            // WQ blend two shapes.
            string key = "AI";
            Dictionary<string, int> values = new Dictionary<string, int>() { { "PH_AA", 60 }, { "PH_OW", 38 } };
            AddExpressionIfNew(key, values);

            key = "O";
            values = new Dictionary<string, int>() { { "PH_OW", 72 }, { "PH_W", 69 } };
            AddExpressionIfNew(key, values);

            AddExpressionIfNew("E", "PH_EE", 59);
            AddExpressionIfNew("U", "PH_UW", 46);
            AddExpressionIfNew("MBP", "PH_M", 71);
            AddExpressionIfNew("FV", "PH_F", 70);

            key = "WQ";
            values = new Dictionary<string, int>() { { "PH_W", 77 }, { "PH_OW", 75 } };
            AddExpressionIfNew(key, values);

            // L reuses PH_OW, while DD and nn both use PH_L.
            AddExpressionIfNew("L", "PH_OW", 70);

            // etc and sil stay empty for this model.
            AddExpressionIfNew("etc");
            AddExpressionIfNew("rest", "PH_AA", 70);
            AddExpressionIfNew("sil");
            AddExpressionIfNew("PP", "PH_M", 100);
            AddExpressionIfNew("FF", "PH_F", 70);
            AddExpressionIfNew("TH", "PH_TH", 70);
            AddExpressionIfNew("DD", "PH_L", 70);
            AddExpressionIfNew("kk", "PH_K", 70);
            AddExpressionIfNew("CH", "PH_SH", 70);
            AddExpressionIfNew("SS", "PH_S", 70);
            AddExpressionIfNew("nn", "PH_L", 70);
            AddExpressionIfNew("RR", "PH_ER", 70);
            AddExpressionIfNew("aa", "PH_AA", 100);
            AddExpressionIfNew("EE", "PH_EH", 100);
            AddExpressionIfNew("ih", "PH_IH", 100);
            AddExpressionIfNew("oh", "PH_OW", 100);
            AddExpressionIfNew("ou", "PH_W", 100);
        }

        /// <summary>
        /// These overloads build the dictionary: an empty one, or a single shape whose weight
        /// defaults to 70.
        /// </summary>
        private void AddExpressionIfNew(string key) => AddExpressionIfNew(key, new Dictionary<string, int>());

        private void AddExpressionIfNew(string key, string phoneme, int value = 70) => AddExpressionIfNew(key, new Dictionary<string, int>() { { phoneme, value } });

        private void AddExpressionIfNew(string key, Dictionary<string, int> values)
        {
            // An existing name wins, so CompleteWithDefaultMapping can run repeatedly without
            // duplicating or overwriting entries.
            if (GetExpression(key) != null)
                return;

            var expression = new BlendshapesExpression();
            // Create(null) has to come first because Name and the shape dictionary are assigned
            // during creation; the expression joins ExpressionList only after it is filled.
            expression.Create(null);

            // Name is set after Create, so the "Neutral_1" rename done in Create never applies to
            // names given here.
            expression.Name.Value = key;
            foreach (var set in values)
            {
                expression.SetBlendShape(set.Key, set.Value);
            }

            ExpressionList.Add(expression);
        }

        public BlendshapesExpression GetExpression(string key)
        {
            // Uses an exact, case-sensitive string comparison; AddExpressionIfNew treats a null
            // result as absent.
            return ExpressionList.Find(E => E.Name.Value == key);
        }
    }
}
