/*
 * Shows the red and blue scores as two digits each, by setting one integer material property on
 * four renderers every frame. The property id is resolved from Mat_NumberParameter on Awake and
 * again on inspector edits.
 */
using UnityEngine;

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
        // A zero digit is sent as 10. For example, a score of 40 sets ones to 10 and tens to 4.
        int Fix(int value)
        {
            return value == 0 ? 10 : value;
        }

        int redOnes = RedScore % 10;
        // Only the last two digits are shown: 123 shows tens 2 and ones 3.
        int redTens = (RedScore % 100) / 10;
        int blueOnes = BlueScore % 10;
        int blueTens = (BlueScore % 100) / 10;

        RedOnesRenderer.material.SetInt(_numberParamId, Fix(redOnes));
        RedTensRenderer.material.SetInt(_numberParamId, Fix(redTens));
        BlueOnesRenderer.material.SetInt(_numberParamId, Fix(blueOnes));
        BlueTensRenderer.material.SetInt(_numberParamId, Fix(blueTens));
    }
}
