using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using static Play;

// Jobs E (39-43): the church's search and arranged proposals, following up sent proposals, answering received
// ones, proposing on a neighbour's field and gifting costumes. The veteran's Ellen (1005, 20, single) has a
// proposal from Henry (1103, of Hanna's family, player 2); Ivan (1201, 24, player 3) is single; Finn, newly wed,
// waits for costumes at the donation box. 100 crystals.
public class MarriageTests
{
	// Job 39: the church's search for singles, then an arranged proposal to one found (ChurchListView).
	[Fact]
	public void ChurchSearchFindsSinglesAndSendsAnArrangedProposal()
	{
		var game = VeteranInTown();
		var found = Await<AvatarModel[]>(done => AvatarModel.Search(18, 30, AvatarModel.Gender.Male, RankCategory.Under,
			Skill.Type.TypeCount, 0, Skill.Type.TypeCount, 0, Skill.Type.TypeCount, 0, false, done));
		var ivan = found.First(a => a.id == 1201);

		var proposal = Await<ProposalModel>(done => ProposalModel.Create(1005, ivan.id.Value, ProposalModel.Approach.Arranged, done, message => { }));

		Assert.All(found, a => Assert.Equal(AvatarModel.Gender.Male, a.gender));
		Assert.DoesNotContain(found, a => a.IsMarried);
		Assert.Equal("Ivan", proposal.toAvatar.name);
		var sent = ReloadedProposals(game).Sent.Single();
		Assert.Equal(ProposalModel.Approach.Arranged, sent.approach);
		Assert.True(sent.Pending);
	}

	// Job 40: cancelling a sent proposal with crystals (ChurchView's cancel, ProposeCancelWindow's pay button).
	[Fact]
	public void CancelledProposalIsGoneAndCharged()
	{
		var game = VeteranInTown();
		var proposal = Await<ProposalModel>(done => ProposalModel.Create(1005, 1201, ProposalModel.Approach.Arranged, done, message => { }));

		Await(done => proposal.Cancel(true, done, message => { }));

		Assert.Empty(ReloadedProposals(game).Sent);
		Assert.Equal(100 - CrystalCalculator.ProposalCancel, ReloadUser().Crystal);
	}

	// Job 40: a proposal cancelled already cannot be cancelled again; ChurchView hears of it through onConflict.
	[Fact]
	public void CancellingAGoneProposalReachesOnConflict()
	{
		VeteranInTown();
		var proposal = Await<ProposalModel>(done => ProposalModel.Create(1005, 1201, ProposalModel.Approach.Arranged, done, message => { }));
		Await(done => proposal.Cancel(false, done, message => { }));
		string conflict = null;

		proposal.Cancel(false, () => { }, message => conflict = message);

		Assert.True(Play.Until(() => conflict != null));
	}

	// Job 41: accepting a received proposal (MarriageOfferView): the proposer joins the family as the spouse.
	[Fact]
	public void AcceptedProposalBringsTheProposerIntoTheFamily()
	{
		var game = VeteranInTown();
		var offer = game.Proposals.Received.Single(p => p.toAvatarId == 1005);

		var accepted = Await<ProposalModel>(done => offer.Accept(done, message => { }));

		Assert.Equal(ProposalModel.State.Accepted, offer.state);
		var henry = Avatars().First(a => a.id == 1103);
		Assert.Equal(1005, henry.spouseId);
		Assert.Equal(200 + accepted.toRewardRankPoint, ReloadUser().status.rankPoint);
		Assert.Empty(ReloadedProposals(game).Received);
	}

	// Job 41: rejecting a received proposal and blocking its sender's player (MarriageOfferView).
	[Fact]
	public void RejectedProposalIsGoneAndTheSenderBlocked()
	{
		var game = VeteranInTown();
		var offer = game.Proposals.Received.Single(p => p.toAvatarId == 1005);

		Await<ProposalResultPoint>(done => offer.Reject(null, done, message => { }));
		Await(done => ProposalBlockUserModel.Block(offer.fromAvatar.user.id.Value, done));

		Assert.Empty(ReloadedProposals(game).Received);
		var blocked = Await<FriendModel[]>(done => ProposalBlockUserModel.Index(1, (users, pages) => done(users)));
		Assert.Contains(blocked, b => b.toUserId == 2);
	}

	// Job 41: an offer already answered cannot be accepted; MarriageOfferView hears of it through onConflict.
	[Fact]
	public void AcceptingAnAnsweredOfferReachesOnConflict()
	{
		var game = VeteranInTown();
		var offer = game.Proposals.Received.Single(p => p.toAvatarId == 1005);
		Await<ProposalResultPoint>(done => offer.Reject(null, done, message => { }));
		string conflict = null;

		offer.Accept(p => { }, message => conflict = message);

		Assert.True(Play.Until(() => conflict != null));
		Assert.Null(Reloaded(1005).spouseId);
	}

	// Job 42: a direct proposal to an avatar on a neighbour's field, then giving it up (OtherTerritoryDetailView).
	[Fact]
	public void DirectProposalOnANeighboursFieldIsSentAndGivenUp()
	{
		var game = VeteranInTown();
		var proposal = Await<ProposalModel>(done => ProposalModel.Create(1005, 1201, ProposalModel.Approach.Direct, done, message => { }));
		Assert.Equal(ProposalModel.Approach.Direct, ReloadedProposals(game).Sent.Single().approach);

		Await(done => proposal.Cancel(false, done, message => { }));

		Assert.Empty(ReloadedProposals(game).Sent);
		Assert.Equal(100, ReloadUser().Crystal);
	}

	// Job 43: costumes gifted to a newly wed avatar at the donation box (Donation -> DonationWindow -> DonationListView
	// -> DonationSelectView's slot and OK -> GiftCostumeDialog), after the help page its first tap shows.
	[Fact]
	public void GiftedCostumesLeaveTheInventory()
	{
		VeteranInTown();
		Assert.True(Play.Until(() => Object.FindObjectOfType<Donation>() != null));
		var box = Object.FindObjectOfType<Donation>();
		box.OnTap(true);
		Play.CloseSupplementalTutorial();
		Assert.True(Play.Until(() => Object.FindObjectOfType<DonationTarget>() != null));
		Object.FindObjectOfType<DonationTarget>().OnDonation();
		var select = Object.FindObjectOfType<DonationSelectView>();
		Assert.True(Play.Until(() => select.CostumeLoadFinishFlg));

		Object.FindObjectOfType<CostumeSelectSlot>().OnSlotButton();
		var gift = select.SelectCostumes.Single();
		select.OnDonationButton();
		Object.FindObjectOfType<GiftCostumeDialog>().OnOKButtonClicked();

		Assert.True(Play.Until(() => box.UnbestowedModel.Length == 0));
		Assert.DoesNotContain(Await<CostumeModel[]>(done => CostumeModel.Index(done)), c => c.id == gift.id);
		Assert.Empty(Await<UnbestowedModel[]>(done => UnbestowedModel.Index(done)));
	}

	//======================================================================
	// Helpers
	//======================================================================

	// The player's proposals reloaded from the server into the game's collection.
	static ProposalCollection ReloadedProposals(GameController game)
	{
		return Await<ProposalCollection>(done => game.Proposals.Reload(done));
	}

}
