using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A character's score icon (Character.scoreIcon): the portrait over a coloured background. The
/// icon's own Image is the background unless another one is set.
/// </summary>
public class ScoreIcon : MonoBehaviour
{
    public Image portrait;
    public Image background;

    void Awake()
    {
        if (background == null)
        {
            background = GetComponent<Image>();
        }
    }
}
