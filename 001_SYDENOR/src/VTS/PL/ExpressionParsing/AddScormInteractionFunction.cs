/*
 * Expression function addScormInteraction: when a ScormWrapper exists, it converts its single
 * argument to a string and records a SCORM interaction in the "Custom" category of type other.
 * That string is passed for both the identifier and the next text parameter, with a neutral
 * result, two zero values and an empty objectives list.
 */
using System.Collections.Generic;
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP.Scorm;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public class AddScormInteractionFunction : Function
    {
        public AddScormInteractionFunction() : base("addScormInteraction")
        {
            AddVoidOverload<object>(value =>
            {
                if (!PersistentSingleton<ScormWrapper>.Exists)
                    return;

                // ToString is called directly on the argument, so a null argument throws here.
                var valueParsed = value.ToString();

                //We suppose that the following identifier doesn't match with the id of a stored interaction
                var scorm = PersistentSingleton<ScormWrapper>.Instance;
                scorm.CreateInteraction("Custom", EInteractionType.other,
                    valueParsed, valueParsed, EInteractionResult.neutral, 
                    0, 0, new List<ScormObjective>());
            });
        }
    }
}
