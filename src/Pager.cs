/*
 * Indicator for one page: setting Active shows the on object and hides the off object, or the
 * reverse.
 */
using UnityEngine;

/// <summary>
/// 1ページに表示できる上限を超えた場合、
/// ファシリティの選択ダイアログ下部に表示される、
/// ページャー一つ分のオブジェクトの制御クラス
/// </summary>
public class Pager : MonoBehaviour
{
    [SerializeField] GameObject on;

    [SerializeField] GameObject off;

    private bool _active;

    public bool Active
    {
        get { return _active; }

        set
        {
            _active = value;

            on.SetActive(_active);
            off.SetActive(!_active);
        }
    }
}
