using UnityEngine;
using TMPro;
using System.Linq;

[ExecuteAlways]
[DisallowMultipleComponent]
public class DeskLabelAssignerForRows : MonoBehaviour
{
    [ContextMenu("Assign Desk Labels")]
    public void AssignLabels()
    {
        Debug.Log("⏳ Assigning labels…");
        // iterate rows in the same order they appear in the hierarchy
        foreach (Transform row in transform.Cast<Transform>()
                                      .OrderBy(r => r.GetSiblingIndex()))
        {
             // parse the row number out of the row object’s name (e.g. “Row 2” → 2)
            string digits = new string(row.name.Trim().Where(char.IsDigit).ToArray());
            if (!int.TryParse(digits, out var rowNum))
            {
                Debug.LogWarning($"[DeskLabelAssigner] Couldn't parse row number from '{row.name}'");
                continue;
            }

            // find the “InfoText” parent under this row
            Transform infoSect = row.Find("InfoText");
            if (infoSect == null)
            {
                Debug.LogWarning($"[DeskLabelAssigner] No 'InfoText' child under '{row.name}'");
                continue;
            }

            // iterate only the InfoText objects, in hierarchy order
            foreach (var info in infoSect.Cast<Transform>()
                                        .Where(t => t.name.StartsWith("InfoText"))
                                        .OrderBy(d => d.GetSiblingIndex()))
            {
                // pull the letter off the InfoText name (“InfoTextA” → 'A')
                string infoName = info.name.Trim();
                // Assumes the name ends in the letter; "InfoText" alone gives 't'.
                char letter = infoName[infoName.Length - 1];

                // build and assign your label (e.g. "A2")
                string label = $"{letter}{rowNum}";

                foreach (TMP_Text t in info.GetComponentsInChildren<TMP_Text>(true))
                {
                    t.text = label;
                    t.name = "Text (TMP) " + label;
                    Debug.Log(t.name + " = " + t.text);    
                }
            }
        }
        Debug.Log("✅ Done assigning labels.");
    }
}
