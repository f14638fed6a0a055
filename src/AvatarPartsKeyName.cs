/*
 * Constant sprite keys that the atlas, the renderer and HasHood use to find avatar parts. Each key
 * with an F-named and a B-named constant has a pair that differs only in the digit after the first
 * letter: 0 for the F constant and 1 for the B constant. Suffixes _L and _R match the left and
 * right constants.
 */
using UnityEngine;

public class AvatarPartsKeyName
{
    /// <summary>
    /// Body, arm, leg and head keys start with "b"; all the others start with "m".
    /// </summary>
    public const string bodyF = "b_0_body_000_00";
    public const string bodyB = "b_1_body_000_00";

    public const string armLF = "b_0_arm_000_00_L";
    public const string armRF = "b_0_arm_000_00_R";
    public const string armLB = "b_1_arm_000_00_L";
    public const string armRB = "b_1_arm_000_00_R";

    public const string legLF = "b_0_leg_000_00_L";
    public const string legRF = "b_0_leg_000_00_R";
    public const string legLB = "b_1_leg_000_00_L";
    public const string legRB = "b_1_leg_000_00_R";

    public const string headF = "b_0_head_000_00";
    public const string headB = "b_1_head_000_00";

    /// <summary>
    /// Eyes, eyebrow and mouth have only a 0-digit key.
    /// </summary>
    public const string eyeL = "m_0_eye_000_00_L";
    public const string eyeR = "m_0_eye_000_00_R";

    public const string eyebrow = "m_0_eyebrow_000_00";

    public const string mouth = "m_0_mouth_000_00";

    /// <summary>
    /// For hair, the final _F or _B tells front hair from back hair, and the digit tells the
    /// facing.
    /// </summary>
    public const string frontHairF = "m_0_hair_000_00_F";
    public const string frontHairB = "m_1_hair_000_00_F";

    public const string backHairF = "m_0_hair_000_00_B";
    public const string backHairB = "m_1_hair_000_00_B";

    public const string beardF = "m_0_beard_000_00";
    public const string beardB = "m_1_beard_000_00";

    public const string hatF = "m_0_hat_000_00";

    public const string glassF = "m_0_glass_000_00";

    public const string topsLF = "m_0_tops_000_00_L";
    public const string topsRF = "m_0_tops_000_00_R";
    public const string topsCF = "m_0_tops_000_00_C";
    public const string topsBF = "m_0_tops_000_00_B";

    public const string btmsLF = "m_0_btms_000_00_L";
    public const string btmsRF = "m_0_btms_000_00_R";
    public const string btmsCF = "m_0_btms_000_00_C";

    public const string skirtF = "m_0_skirt_000_00";
    
    /// <summary>
    /// These hood keys, together with hoodBB, are the three that AvatarAtlas.HasHood checks.
    /// </summary>
    public const string hoodFF = "m_0_hood_000_00_F";
    public const string hoodBF = "m_0_hood_000_00_B";

    public const string hatB = "m_1_hat_000_00";

    public const string glassB = "m_1_glass_000_00";
    
    public const string topsLB = "m_1_tops_000_00_L";
    public const string topsRB = "m_1_tops_000_00_R";
    public const string topsCB = "m_1_tops_000_00_C";
    public const string topsBB = "m_1_tops_000_00_B";

    public const string btmsLB = "m_1_btms_000_00_L";
    public const string btmsRB = "m_1_btms_000_00_R";
    public const string btmsCB = "m_1_btms_000_00_C";

    public const string skirtB = "m_1_skirt_000_00";

    public const string hoodBB = "m_1_hood_000_00_B";
}
