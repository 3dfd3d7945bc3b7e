/*
 * Drives the player's own city building for the Social feature. A social billboard is shown when
 * the player is not visiting, Social is unlocked, and either no Facebook login exists or the
 * connect reward is still uncollected. The intro-finished event, the Facebook-connected event
 * (subscribed only when logged out) and the reward-collected event (subscribed only when
 * uncollected) each re-check that billboard, and OnDestroy unsubscribes all three. A tap runs the
 * base behaviour once Social is unlocked; otherwise it shows a floating unlock hint.
 */
using System;
using UnityEngine;

public class MyCityBuildingController : StaticCityBuildingController
{
	public override void InitWithMeshNode(GameObject meshObject, int profileId, GameState gameState)
	{
		base.InitWithMeshNode(meshObject, profileId, gameState);
		this.RefreshSocialBillboard();
		EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.IntroAnimationFinished, new Action<EventData>(this.OnIntroAnimationFinished), null), false);
		if (!FacebookManager.IsLoggedIn)
		{
			EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.FacebookConnected, new Action<EventData>(this.OnFacebookConnected), null), false);
		}
		if (!gameState.PlayerState.CollectedFacebookConnectReward)
		{
			EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.FacebookConnectRewardCollected, new Action<EventData>(this.OnFacebookRewardCollected), null), false);
		}
	}

	protected override void HandleTap()
	{
		if (GameState.Instance.PlayerState.IsUnlocked(Feature.Social))
		{
			base.HandleTap();
		}
		else
		{
			int num;
			// When a level requirement exists, num carries it, so 12 gives "Reach level 12 to
			// unlock!".
			bool levelForFeatureIfApplicable = Parameters.Instance.GetLevelForFeatureIfApplicable(Feature.Social, out num);
			if (levelForFeatureIfApplicable)
			{
				FloatingTextBillboard.CreateAsBillboard("Reach level " + num + " to unlock!", base.gameObject, this.GetTopPosition());
			}
			else
			{
				FloatingTextBillboard.CreateAsBillboard("Play more to unlock!", base.gameObject, this.GetTopPosition());
			}
		}
	}

	private void RefreshSocialBillboard()
	{
		SocialBillboard billboard = this.GetBillboard<SocialBillboard>();
		// The Facebook clause comes down to: not logged in, or logged in with the connect reward
		// not yet collected.
		bool showBillboard = !GameController.Instance.VisitManager.IsVisiting && GameState.Instance.PlayerState.IsUnlocked(Feature.Social) && (!FacebookManager.IsLoggedIn || (FacebookManager.IsLoggedIn && !GameState.Instance.PlayerState.CollectedFacebookConnectReward));
		bool hasBillboard = billboard != null;
		if (showBillboard)
		{
			if (!hasBillboard)
			{
				MenuManager.Instance.BillboardManager.AddBillboardMenu(SocialBillboard.Create(this), 0f);
			}
			else if (hasBillboard)
			{
				billboard.Refresh();
			}
		}
		if (!showBillboard && hasBillboard)
		{
			billboard.Close();
		}
	}

	private void OnIntroAnimationFinished(EventData data)
	{
		this.RefreshSocialBillboard();
	}

	private void OnFacebookConnected(EventData data)
	{
		// If a social menu is already on top it is refreshed; otherwise a friends menu is queued
		// behind any open menu.
		SocialMenu socialMenu = MenuManager.Instance.TopMenu as SocialMenu;
		if (socialMenu == null)
		{
			MenuManager.Instance.ShowMenu(SocialMenu.CreateForFriends(), MenuManager.MenuDisplayMode.Queued);
		}
		else
		{
			socialMenu.Refresh();
		}
		this.RefreshSocialBillboard();
	}

	private void OnFacebookRewardCollected(EventData data)
	{
		this.RefreshSocialBillboard();
	}

	public override void OnDestroy()
	{
		// All three are unsubscribed, including those InitWithMeshNode skipped because of login or
		// reward state.
		EventManager.Instance.Unsubscribe(EventSubscription.Create(GameEvent.IntroAnimationFinished, new Action<EventData>(this.OnIntroAnimationFinished), null));
		EventManager.Instance.Unsubscribe(EventSubscription.Create(GameEvent.FacebookConnected, new Action<EventData>(this.OnFacebookConnected), null));
		EventManager.Instance.Unsubscribe(EventSubscription.Create(GameEvent.FacebookConnectRewardCollected, new Action<EventData>(this.OnFacebookRewardCollected), null));
		base.OnDestroy();
	}
}
