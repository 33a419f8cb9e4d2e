/*
 * Whenever it is enabled, it moves its object to the end of its parent's children, so it draws
 * over its siblings.
 */
using UnityEngine;

public class BringToFront : MonoBehaviour {
    // アクティブになったら親オブジェクトの最後に移動させる
    void OnEnable() {
        transform.SetAsLastSibling();
    }
}
