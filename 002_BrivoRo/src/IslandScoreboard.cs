using UnityEngine;

/// <summary>
/// Shows each team's score as two digits; only the last two digits of a score are shown.
/// </summary>
public class IslandScoreboard : MonoBehaviour
{
    public Renderer RedOnesRenderer;
    public Renderer RedTensRenderer;
    public Renderer BlueOnesRenderer;
    public Renderer BlueTensRenderer;
    public string Mat_NumberParameter;

    private int _numberParamId;

    public int BlueScore;
    public int RedScore;

    private void Awake()
    {
        _numberParamId = Shader.PropertyToID(Mat_NumberParameter);
    }

    private void OnValidate()
    {
        _numberParamId = Shader.PropertyToID(Mat_NumberParameter);
    }

    private void Update()
    {
        // A zero digit maps to 10, so the digit material expects 10 to mean zero.
        int Fix(int value)
        {
            return value == 0 ? 10 : value;
        }

        int ones = RedScore % 10;
        int tens = (RedScore % 100) / 10;
        int ones2 = BlueScore % 10;
        int tens2 = (BlueScore % 100) / 10;

        RedOnesRenderer.material.SetInt(_numberParamId, Fix(ones));
        RedTensRenderer.material.SetInt(_numberParamId, Fix(tens));
        BlueOnesRenderer.material.SetInt(_numberParamId, Fix(ones2));
        BlueTensRenderer.material.SetInt(_numberParamId, Fix(tens2));
    }
}
