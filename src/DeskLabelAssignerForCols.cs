using System.Linq;
using TMPro;
using UnityEngine;

[ExecuteAlways]
[DisallowMultipleComponent]
public class DeskLabelAssignerForCols : MonoBehaviour
{
    [ContextMenu("Assign Desk Labels")]
    public void AssignLabels()
    {
        Debug.Log("Assigning labels...");
        // iterate columns in the same order they appear in the hierarchy
        foreach (Transform col in transform.Cast<Transform>()
                                      .OrderBy(c => c.GetSiblingIndex()))
        {
            // figure out which letter this column should be ('A','B', etc.)
            char letter = col.name.Trim().Last();

            // get only the Desk children that carry a label text, in scene order
            var desks = col.Cast<Transform>()
                            .Where(t => t.GetComponentInChildren<TMP_Text>(true) != null)
                            .OrderBy(t => t.GetSiblingIndex())
                            .Select((d, idx) => new { Desk = d, Index = idx })
                            .ToArray();

            // assign sequential 1-based numbers
            foreach (var desk in desks)
            {
                var texts = desk.Desk.GetComponentsInChildren<TMP_Text>(true);
                string label = $"{letter}{desk.Index + 1}";
                foreach (TMP_Text t in texts)
                {
                    // Every text under a desk gets the same label.
                    t.text = label;
                    t.name = "Text (TMP) " + label;
                    Debug.Log(t.name + " = " + t.text);
                }
            }
        }
        Debug.Log("Done with assigning labels.");
    }
}
