/*
 * Resizes three UI bars every frame to match the player's hunger, health and mana ratios. Each
 * bar's height at Start counts as its full size.
 */
using UnityEngine;

public class MeterUpdate : MonoBehaviour
{
    public RectTransform HungerMeter;
    public RectTransform HealthMeter;
    public RectTransform ManaMeter;
    public RectTransform HungerMeterBg;
    public RectTransform HealthMeterBg;
    public RectTransform ManaMeterBg;
    private float hungerHeight;
    private float healthHeight;
    private float manaHeight;
    // Start is called before the first frame update
    void Start()
    {
        // These heights are the 100% reference. For example, a 200-unit bar with 30 of 60 HP is
        // drawn at 100 units.
        hungerHeight = HungerMeter.sizeDelta.y;
        healthHeight = HealthMeter.sizeDelta.y;
        manaHeight = ManaMeter.sizeDelta.y;
    }

    // Update is called once per frame
    void Update()
    {
        // The float cast makes the division fractional even if both operands are integers. Only
        // the height changes; the width is kept.
        float percent = (float)Roguelike.Player.Instance.Fullness / Roguelike.Player.Instance.MaxFullness;
        HungerMeter.sizeDelta = new Vector2(HungerMeter.sizeDelta.x, hungerHeight * percent);
        percent = (float)Roguelike.Player.Instance.CurrHP / Roguelike.Player.Instance.MaxHP;
        HealthMeter.sizeDelta = new Vector2(HealthMeter.sizeDelta.x, healthHeight * percent);
        percent = (float)Roguelike.Player.Instance.CurrMana / Roguelike.Player.Instance.MaxMana;
        ManaMeter.sizeDelta = new Vector2(ManaMeter.sizeDelta.x, manaHeight * percent);
    }
}
