using UnityEngine;

/// <summary>
/// The newcomer campaign banner of the matchmaking candidates: the campaign period and a link to
/// its help page.
/// </summary>
public class NewComerCampaignView : MonoBehaviour
{
	[SerializeField]
	private UILabel periodLabel;

	private void OnEnable()
	{
		EvtNewComer evt = Evt.Instance != null ? Evt.Instance.evtNewComer : null;
		if (evt == null)
		{
			periodLabel.text = string.Empty;
			return;
		}
		periodLabel.text = evt.startAt.ToString("M/d") + " ～ " + evt.endAt.ToString("M/d");
	}

	public void OnHelpButton()
	{
		EvtNewComer evt = Evt.Instance != null ? Evt.Instance.evtNewComer : null;
		if (evt != null && !string.IsNullOrEmpty(evt.HelpUrl))
		{
			Application.OpenURL(evt.HelpUrl);
		}
	}
}
