/*
 * Periodically asks the server what has changed since the previous check and applies each reported
 * item: proposals, chopped trees, popularity counts, the kiosk effect, balloon cargo and returned
 * shopping carts. StartPolling runs a coroutine that calls Check and then waits GameController's
 * Environment.pollingInterval; StopPolling ends the loop and clears isActive. Only the proposal
 * and popularity handlers read isActive, so a response that arrives after stopping skips those two
 * but still applies the others.
 */
using System.Collections;
using UnityEngine;

public class PollingController : MonoBehaviour
{
    /// <summary>
    /// Filled from the /api/polling response by Net.HTTP.GetAndParse.
    /// </summary>
    public class PollingResult
    {
        public struct Popularity
        {
            public int friendCount;
            public int bookmarkedCount;
            public int visitorCount;
            public int receivedGameFriendRequestCount;
            public int receivedRealFriendRequestCount;
        }

        public bool proposal;
        public Popularity popularity;
        public bool soldoutKioskProductExist;
        public bool choppedTreeExist;
        public bool balloonCargoExists;
        public int[] purchasedShoppingCartNumbers;
    }

    const string DateTimeFormat = "yyyy/MM/dd HH:mm:ss";
    GameTime lastRequestedAt;
    bool isActive;
    bool firstCheck = true;

    Balloon _balloon;

    public void StartPolling()
    {
        isActive = true;
        // The coroutine is started by name so that StopCoroutine("Polling") in StopPolling can
        // stop it.
        StartCoroutine( "Polling" );
    }

    public void StopPolling()
    {
        isActive = false;
        StopCoroutine( "Polling" );
    }

    IEnumerator Polling()
    {
        while( true )
        {
            // Check runs before the first wait, so polling starts immediately.
            Check();
            yield return new WaitForSeconds( SingletonBehaviour<GameController>.Instance.Environment.pollingInterval );
        }
    }

    [ContextMenu( "Check" )]
    public void Check()
    {
        if( firstCheck )
        {
            firstCheck = false;
            // On the first call there is no earlier time to report, so the request asks from the
            // current game time.
            lastRequestedAt = GameTime.Now;
        }
        WWWForm param = new WWWForm();
        // Sent as an RFC 1123 string via the "R" format.
        param.AddField( "requested_at", lastRequestedAt.ToString( "R" ) );

        Net.HTTP.GetAndParse<PollingResult>( "/api/polling", param, ( PollingResult result ) => {
            if( result.proposal )
            {
                ProposalEventCheck();
            }
            if( result.choppedTreeExist )
            {
                ChoppedTreeUpdate();
            }
            RefreshPopularity( result );
            UpdateKioskFacilityEffect( result.soldoutKioskProductExist );
            if (result.balloonCargoExists)
            {
                SetActiveBalloonEffect();
            }
            CheckCart( result.purchasedShoppingCartNumbers );
        } );
        // lastRequestedAt moves to the send time as soon as the request is issued, not when the
        // response arrives, so the next check asks from this send onward.
        lastRequestedAt = GameTime.Now;
    }

    private void ProposalEventCheck()
    {
        if( !isActive )
        {
            return;
        }
        // Reloads proposals first and runs the event check only in the reload's completion
        // callback, so the check sees the new data.
        SingletonBehaviour<AvatarEventChecker>.Instance.ReloadProposal( delegate(ProposalCollection collection) {
            SingletonBehaviour<AvatarEventChecker>.Instance.CheckProposalEvent(false );
        } );
    }

    private void ChoppedTreeUpdate()
    {
        ChopperModel.Index(
            SingletonBehaviour<GameController>.Instance.User.id.Value,
            delegate(ChopperModel[] models ) {
                SingletonBehaviour<FacilityManager>.Instance.InitializeChoppers( models );
            }
        );
    }

    private void RefreshPopularity( PollingResult result )
    {
        if( !isActive )
        {
            return;
        }
        UserModel user = SingletonBehaviour<GameController>.Instance.User;
        user.popularity.friendCount = result.popularity.friendCount;
        user.popularity.bookmarkedCount = result.popularity.bookmarkedCount;
        user.popularity.visitorCount = result.popularity.visitorCount;
        user.popularity.receivedGameFriendRequestCount = result.popularity.receivedGameFriendRequestCount;
        user.popularity.receivedRealFriendRequestCount = result.popularity.receivedRealFriendRequestCount;

        IngameController.Instance.IngameUIRoot.RefreshPopularity();
        // The count shown is read from the user model after the game and real friend-request
        // counts above have been copied into it.
        IngameController.Instance.IngameUIRoot.RefreshReceivedFriendRequestCount( user.popularity.receivedFriendRequestCount );
    }

    /// <summary>
    /// The isActive parameter here is the response's sold-out flag and hides the polling field of
    /// the same name; it is passed to the first KioskFacillity found, if there is one.
    /// </summary>
    private void UpdateKioskFacilityEffect( bool isActive )
    {
        var kiosk = SingletonBehaviour<FacilityManager>.Instance.Find<KioskFacillity>(f => f is KioskFacillity);

        if (kiosk != null)
        {
            kiosk.SetActiveEffect( isActive );
        }
    }

    void SetActiveBalloonEffect()
    {
        // The balloon is looked up once and cached; this method only turns the shine on, never
        // off.
        if( _balloon == null )
        {
            _balloon = SingletonBehaviour<IngameTerritory>.Instance.GetBalloon();
        }

        if( _balloon != null )
        {
            _balloon.Shine( true );
        }
    }

    /// <summary>
    /// カート返却確認
    /// </summary>
    private void CheckCart(int[] numbers)
    {
        // A null array means the response listed no returned carts.
        if (numbers == null)
        {
            return;
        }

        ShoppingCartFacility shoppingCart = SingletonBehaviour<FacilityManager>.Instance.ShoppingCart;
        shoppingCart.CartReturnFromOtherTerritory(numbers);
    }
}
