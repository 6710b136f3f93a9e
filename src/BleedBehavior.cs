using UnityEngine;

/// <summary>
/// Storm damage effect of the snake head: while bleeding, the head sprite pulses toward the bleed
/// colour; stopping gives it back its own colour.
/// </summary>
public class BleedBehavior : MonoBehaviour
{
    [SerializeField] private SpriteRenderer headSprite;
    [SerializeField] private Color bleedColor = Color.red;
    [SerializeField] private float pulseSpeed = 4f;

    private Color headColor;
    private bool isBleeding;

    public void SetBleeding(bool isBleeding)
    {
        if (this.isBleeding == isBleeding)
            return;

        this.isBleeding = isBleeding;
        if (isBleeding)
            headColor = headSprite.color;
        else
            headSprite.color = headColor;
    }

    private void Update()
    {
        if (isBleeding)
            headSprite.color = Color.Lerp(headColor, bleedColor, Mathf.PingPong(Time.time * pulseSpeed, 1f));
    }
}
