/*
 * Turns a button badge on only when a current invitation event exists, is active, and the user's
 * invitation count is below the event's limit; missing data turns it off.
 */
using UnityEngine;

public class InviteEventBadgeController : MonoBehaviour {
    [SerializeField]
    private ButtonBadge badge;

    public void UpdateView() {
        EvtInvitation evtInvitation = EvtInvitation.Current;
        UserModel user = SingletonBehaviour<GameController>.Instance.User;

        if (evtInvitation == null || user.invitation == null) {
            badge.IsEnable = false;
        } else {
            // With a limit of 5, a count of 4 shows the badge and a count of 5 hides it.
            if (evtInvitation.IsActive && user.invitation.invitationCount < evtInvitation.limitNumber) {
                badge.IsEnable = true;
            } else {
                badge.IsEnable = false;
            }
        }

    }

}
