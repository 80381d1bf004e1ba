/*
 * Base class for menu entries: subclasses override Activate and ActivateAlt, callers set selected,
 * and Update animates the result each frame. It shows lockObject only while locked, eases child
 * text colours towards SelectedColor or UnselectedColor when invertSelectedColor is set, and when
 * selectedSize is not 1 pulses the scale while selected and eases position and rotation back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using FMODUnity;

public class MenuOption: MonoBehaviour {
    Image img;
    public bool locked;
    public GameObject lockObject;
    [HideInInspector] public RectTransform rt;
    [HideInInspector] public bool selected;
    [HideInInspector] public bool hover;
    public bool invertSelectedColor;
    public float selectedSize = 1;
    public Color SelectedColor = Color.black;
    public Color UnselectedColor = Color.white;
    Vector3 initialSize;
    float undulationSpeed = 1;
    float undulationAmount = 0.05f;
    ILayoutElement[] textArray;
    [HideInInspector] public bool hidden;

    /// <summary>
    /// A speed of 2π gives one pulse per second; text elements and starting scale are captured once
    /// here, so text added later is not recoloured.
    /// </summary>
    protected virtual void Awake () {
        undulationSpeed = 2*Mathf.PI;
        textArray = GetComponentsInChildren<ILayoutElement>();
        initialSize = transform.localScale;
    }

    protected virtual void Update () {
        if (lockObject)
        {
            lockObject.SetActive(locked);
        }
        if (invertSelectedColor)
        {
            for (int i = 0; i < textArray.Length; i++)
            {
                if (textArray[i] is TMPro.TextMeshProUGUI)
                {
                    if (selected)
                    {
                        ((TMPro.TextMeshProUGUI)textArray[i]).color = Color.Lerp(((TMPro.TextMeshProUGUI)textArray[i]).color, SelectedColor, Time.unscaledDeltaTime*10);
                    }
                    else
                    {
                        ((TMPro.TextMeshProUGUI)textArray[i]).color = Color.Lerp(((TMPro.TextMeshProUGUI)textArray[i]).color, UnselectedColor, Time.unscaledDeltaTime*10);
                    }
                }
                else if (textArray[i] is Text)
                {
                    if (selected)
                    {
                        ((Text)textArray[i]).color = Color.Lerp(((Text)textArray[i]).color, SelectedColor, Time.unscaledDeltaTime*10);
                    }
                    else
                    {
                        ((Text)textArray[i]).color = Color.Lerp(((Text)textArray[i]).color, UnselectedColor, Time.unscaledDeltaTime*10);
                    }
                }
            }
        }
        if(selectedSize != 1)
        {
            if(selected)
            {
                // Target scale is initialSize times selectedSize plus or minus 0.05, so with
                // selectedSize 1.2 it swings between 1.15 and 1.25.
                transform.localScale = Vector3.Lerp(transform.localScale, initialSize * (Mathf.Sin(Time.unscaledTime*undulationSpeed)*undulationAmount+selectedSize), Time.unscaledDeltaTime*10);
            }
            else
            {
                transform.localScale = Vector3.Lerp(transform.localScale, initialSize, Time.unscaledDeltaTime * 10);
            }
            transform.localPosition = Vector3.Lerp(transform.localPosition, new Vector3(0, transform.localPosition.y, 0), Time.unscaledDeltaTime*10);
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.identity, Time.unscaledDeltaTime * 10);
        }
    }

    /// <summary>
    /// Lets locked block activation; MultiOption uses this path, while MapOptionsMenu calls
    /// Activate directly.
    /// </summary>
    public virtual void ActivateRespectLock()
    {
        if (!locked)
        {
            Activate();
        }
    }

    public virtual void Activate()
    {

    }

    public virtual void ActivateAlt()
    {

    }
}
