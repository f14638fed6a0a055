/// <summary>
/// Menu for the model-change flow: it lays out its button grid on Initialize and opens an external
/// page. It pushes either the code-input view or a code-check view onto the navigation stack after
/// adding that view under the base UI.
/// </summary>
public class ModelChangeMenuView : BaseUI
{
	[UnityEngine.SerializeField]
	UIGrid grid;
	[UnityEngine.SerializeField]
	UIButton inputButton;
	[UnityEngine.SerializeField]
	UIButton confirmButton;

	public virtual void Initialize ()
	{
		grid.repositionNow = true;
		grid.Reposition();
	}

	public void OnAttentionButton()
	{
		UnityEngine.Application.OpenURL(OfficialSite.ChangeModelURL);
	}

	public void OnCordInputButton()
	{
		ModelChangeCodeInputView window = 
			SingletonBehaviour<UIManager>.Instance.GenerateUI<ModelChangeCodeInputView>(
				"ModelChangeCodeInputView"
			);

		navigation.BaseUI.AddChild(window);
		navigation.PushUI(window, true);
	}

	public void OnCordConfirmationButton()
	{
		CodeCheckView window = 
			SingletonBehaviour<UIManager>.Instance.GenerateUI<CodeCheckView>(
				"ModelChangeCodeCheckView"
			);

		navigation.BaseUI.AddChild(window);
		navigation.PushUI(window, true);
	}
}
