using UnityEngine;
using UnityEngine.PostProcessing;

public class GodRay : MonoBehaviour
{
    public Gradient gradient;

    private MaterialPropertyBlock mpb;
    private SpriteRenderer sr;
    private float offset;

    private const string color = "_Color";
    private const string mainTex = "_MainTex";


    // Start is called before the first frame update
    void Start()
    {
        // Shares the property block held by GradientModifier, so that component must sit on the
        // same object and have created mpb before this Start runs.
        mpb = GetComponent<GradientModifier>().mpb;
        sr = GetComponent<SpriteRenderer>();
        offset = UnityEngine.Random.value * 10f;
    }

    // Update is called once per frame
    void Update()
    {
        // Sin gives -1..1 but Gradient.Evaluate clamps to 0..1, so the colour holds at the first
        // key for half of each cycle. The random offset keeps rays out of step.
        mpb.SetColor(color, gradient.Evaluate(Mathf.Sin(Time.time + offset)));
        sr.SetPropertyBlock(mpb);
    }
}
