using UnityEngine;
/// <summary>
/// This is a container for data that is initially 
/// created from other scripts and used to pass 
/// live data to viewing components without having to change
/// everything else that uses that data or create a 
/// new container. 
/// </summary>
[System.Serializable]
public class ExtraDetails
{
    /// <summary>
    /// Each element keeps two figures side by side, a damage value and a multiplier. Screens read
    /// both as they stand, so whichever script fills them decides what they mean together.
    /// </summary>
    public float magicDmgDisplay;
    public float magicMultDisplay;
    public float earthDmgDisplay;
    public float earthMultDisplay;
    public float fireDmgDisplay;
    public float fireMultDisplay;
    public float iceDmgDisplay;
    public float iceMultDisplay;
    public float shockDmgDisplay;
    public float shockMultDisplay;
    public float acidDmgDisplay;
    public float acidMultDisplay;
    public float poisonDmgDisplay;
    public float poisonMultDisplay;
    public float holyDmgDisplay;
    public float holyMultDisplay;
    public float slashingDmgDisplay;
    public float slashingMultDisplay;
    public float piercingDmgDisplay;
    public float piercingMultDisplay;
    public float bluntDmgDisplay;
    public float bluntMultDisplay;

    /// <summary>
    /// Defence figures follow the same pattern as the damage block. Shields exist for fewer
    /// elements than damage does, and there are extra entries for healing, a generic shield and
    /// armour.
    /// </summary>
    public float healAmount;
    public float healMult;
    public float earthShieldAmount;
    public float earthShieldMult;
    public float fireShieldAmount;
    public float fireShieldMult;
    public float iceShieldAmount;
    public float iceShieldMult;
    public float shockShieldAmount;
    public float shockShieldMult;
    public float acidShieldAmount;
    public float acidShieldMult;
    public float poisonShieldAmount;
    public float poisonShieldMult;
    public float genericShieldAmount;
    public float genericShieldMult;
    public float armorAmount;
    public float armorMult;
}
