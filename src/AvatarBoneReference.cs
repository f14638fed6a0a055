using UnityEngine;

// 전면과 후면 본이 동일 구조를 가지기 때문에, 이 컴포넌트가 추가되는 두 오브젝트의 본은 동일한 구조를 가진다.
public class AvatarBoneReference : MonoBehaviour
{
	public GameObject boneRootFront;
	public GameObject boneRootBack;
}
