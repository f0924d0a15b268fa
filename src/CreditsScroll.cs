using UnityEngine;

public class CreditsScroll : MonoBehaviour
{
    public RectTransform textTransform;        // assign in Inspector
    public RectTransform viewport;             // assign in Inspector
    public float scrollSpeed = 50f;            // units per second

    private float startY;
    private float endY;

    void OnEnable()
    {
        // 1) Measure text and viewport heights
        float textHeight     = textTransform.rect.height;
        float viewportHeight = viewport.rect.height;

        // 2) Start so the text's bottom edge is at the viewport's bottom
        startY = -(textHeight / 2f) - (viewportHeight / 2f);

        // 3) End so the text's top edge is at the viewport's top
        endY = (textHeight / 2f) + (viewportHeight / 2f);

        // 4) Force the text object to that starting position
        Vector3 p = textTransform.localPosition;
        p.y = startY;
        textTransform.localPosition = p;
    }

    void Update()
    {
        // Scroll upward
        textTransform.localPosition += Vector3.up * scrollSpeed * Time.deltaTime;

        // Loop when the top of the text passes the viewport's top
        if (textTransform.localPosition.y >= endY)
        {
            Vector3 p = textTransform.localPosition;
            p.y = startY;
            textTransform.localPosition = p;
        }
    }
}
