using UnityEngine;
using TMPro;

public class FloatingScore : MonoBehaviour
{
    public TMP_Text scoreText;
    public Transform followTarget;
    public Vector3 offset = new Vector3(0f, 1f, 0f);
    public float hideDelay = 1.5f;

    public void Initialize(float score, Vector3 position, Transform target)
    {
        transform.position = position;
        followTarget = target;
        SetScore(score);
    }

    public void SetScore(float score)
    {
        scoreText.text = $"+{score:0.0}";
    }

    public void HideAfterDelay()
    {
        Destroy(gameObject, hideDelay);
    }

    private void LateUpdate()
    {
        if (followTarget != null)
            transform.position = followTarget.position + offset;
    }
}
