/*
 * Rebuilds the editor widgets for an objective's config. It clears the previous active rows, then
 * clones one string drawer for each public string field found by reflection. Any other field type
 * produces a warning and gets no row.
 */
using System.Reflection;
using UnityEngine;

namespace PuzzleCore
{
    public class ObjectiveViewConfigDrawer : View
    {
        [SerializeField] private ObjectiveConfigStringDrawer objectiveConfigStringDrawerTemplate;

        public void DrawConfig(object config)
        {
            foreach (Transform child in transform)
            {
                // Inactive children are skipped, so a disabled template kept under this transform
                // survives the rebuild.
                if (child.gameObject.activeSelf)
                {
                    Destroy(child.gameObject);
                }
            }
            var fields = config.GetType().GetFields();
            foreach (var field in fields)
            {
                if (field.IsPublic)
                {
                    if (field.FieldType == typeof(string))
                    {
                        var stringView = Obj.Create<ObjectiveConfigStringDrawer>(objectiveConfigStringDrawerTemplate, gameObject);
                        // The template may be inactive, so the clone is switched on before Init
                        // binds it.
                        stringView.gameObject.SetActive(true);
                        stringView.Init(config, field);
                    }
                    else
                    {
                        Log.Warning($"Unsupported field type in objective config for drawing in Level Editor: {field.FieldType}");
                    }
                }
            }
        }
    }
}
