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
			UIRootWithCamera();
			Add("IngameCamera");
			Add("IngameTerritory");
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
			Add("IngameController");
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
	static void UIRootWithCamera()
	{
		GameObject root = new GameObject("UI Root");
		root.AddComponent<UIRoot>();
		GameObject camera = new GameObject("Camera");
		camera.layer = 8;
		camera.transform.parent = root.transform;
		camera.AddComponent<Camera>();
		camera.AddComponent<UICamera>();
	}

	// An object named after the class it carries: asking the placeholder for a MonoBehaviour adds that class.
	static void Add(string name)
	{
		GameObject gameObject = Object.Instantiate(Placeholder.Asset(name));
		gameObject.name = name;
		gameObject.GetComponent<MonoBehaviour>();
	}
}
