using UnityEngine;

/// <summary>
/// チュートリアル対象オブジェクト
/// </summary>
public class TutorialFieldTarget : FieldObject
{
}
