// The start's scene list (GUIDE.md, "The start"): each scene that the program loads, with the objects it
// starts with. No scene file exists here, so each object is a placeholder named after the class it carries,
// and its serialized fields are filled as the engine stand-in fills a placeholder's.
using UnityEngine;

public static class Scenes
{
	public static void Register()
	{
		EngineLoop.RegisterScene("Title", () => {
			UIRootWithCamera();
			Add("GameController");
			Add("TitleController");
		});
		EngineLoop.RegisterScene("Prologue", () => {
			UIRootWithCamera();
			Add("PrologueController");
		});
		EngineLoop.RegisterScene("AvatarCreate", () => {
			UIRootWithCamera();
			Add("AvatarCreateController");
		});
		EngineLoop.RegisterScene("Ingame", () => {
			GameObject uiCamera = UIRootWithCamera();
			// The field's camera is the main camera (Camera.main), which field objects are drawn and tapped through.
			Add("IngameCamera").tag = "MainCamera";
			// The field's collider spans the grid's tiles (87 x 87 diamonds of 128 x 64 from TerritorySettings.gridBase):
			// OrderInLayerManager sorts what stands on the field by where it lies in these bounds.
			BoxCollider field = Add("IngameTerritory").AddComponent<BoxCollider>();
			field.center = new Vector3(29f, 9f, 0f);
			field.size = new Vector3(11136f, 5568f, 0f);
			Add("FacilityManager");
			Add("ObstacleControl");
			Add("UntappedLandControl");
			Add("OrderBoardManager");
			Add("EventManager");
			Add("FieldMessageNoticer");
			Add("SimpleMessageNoticer");
			Add("IconLauncher");
			Add("NPCAvatarManager");
			Add("RemainingTimeExecuter");
			Add("AvatarEventChecker");
			Add("VisitedAvatarManager");
			Add("KioskManager");
			// The HUD that the controller's ingameUIRoot names sits under the UI root's camera, as NGUI draws it.
			Add("IngameController").transform.Find("IngameUIRoot").parent = uiCamera.transform;
		});
		EngineLoop.RegisterScene("FamilyTree", () => {
			UIRootWithCamera();
			Add("FamilyTree");
			Add("FamilyTreeUIRoot");
			Add("FamilyTreeController");
		});
		EngineLoop.RegisterScene("DNAReference", () => {
			UIRootWithCamera();
			Add("DNACommon");
			Add("DNAReferenceController");
		});
		EngineLoop.RegisterScene("DNAManipulate", () => {
			UIRootWithCamera();
			Add("DNAManipulate");
			Add("DNAManipulateController");
		});
		EngineLoop.RegisterScene("ChangeClothes", () => {
			UIRootWithCamera();
			Add("ChangeClothes");
			Add("ChangeClothesController");
		});
	}

	// The NGUI root every scene has, with its camera on layer 8, where UICamera.FindCameraForLayer(8) finds it.
	static GameObject UIRootWithCamera()
	{
		GameObject root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		GameObject camera = new GameObject("Camera");
		camera.layer = 8;
		camera.transform.parent = root.transform;
		camera.AddComponent<Camera>();
		camera.AddComponent<UICamera>();
		return camera;
	}

	// An object named after the class it carries: asking the placeholder for a MonoBehaviour adds that class.
	static GameObject Add(string name)
	{
		GameObject gameObject = Object.Instantiate(Placeholder.Asset(name));
		gameObject.name = name;
		gameObject.GetComponent<MonoBehaviour>();
		return gameObject;
	}
}
