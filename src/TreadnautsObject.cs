/*
 * Tracks which player index owns a networked object, with -1 meaning none, and lets that ownership
 * lapse after ownershipTime seconds. Offline, SetOwnership applies the change locally; online, it
 * sends an RPC to every client, and it can pass the change on to an attached jelly ball. When the
 * new owner is the local player and no remote player stands on the object, the Photon view is
 * handed to this client, but only if more than 0.3 seconds have passed since the last transfer.
 * Start first gives the view to the master client.
 */
using UnityEngine;

public class TreadnautsObject : Photon.PunBehaviour
{
	/// <summary>
	/// Time of the last Photon transfer of this view, set in OnOwnershipTransfered and checked
	/// against the 0.3 second limit.
	/// </summary>
	protected float lastSwappedOwner;
	public float ownershipTime;
	public int ownedByPlayer = -1;
	public int oldOwner = -1;
	/// <summary>
	/// Player holding mega ownership, or -1; it runs on its own timer alongside ownedByPlayer.
	/// </summary>
	public int MEGAOWNER = -1;

	const string endOwnership = "EndOwnership";

	void Start(){
		if(photonView && gameObject && NetworkManager.Online()){
			photonView.TransferOwnership(PhotonNetwork.masterClient);
		}
	}

	public virtual void SetOwnership(int player, bool mega = false, bool testBalloon = true){
		if(!NetworkManager.Online() || !photonView) {
			SetOwnershipPrivate(player, mega);
		}
		else {
			photonView.RPC("SetOwnershipPrivate",PhotonTargets.All, player, mega);
		}

		if(testBalloon) {
			SetBalloonOwnership(player);
		}
	}

	private void SetBalloonOwnership(int player){
		JellySpriteReferencePoint jrp = GetComponent<JellySpriteReferencePoint>();
		if(jrp){
			JellyBallSync jbs = jrp.JellySprite.GetComponent<JellyBallSync>();
			if(jbs){
				jbs.SetOwnership(player);
			}
		}
	}
	
	protected bool NonLocalPlayerStanding(){
		foreach(Collider2D c in GetComponentsInChildren<Collider2D>()){
			if(!c.isTrigger){
				foreach(PlayerData pd in GameManager.instance.GetLivingPlayers()){
					if(pd.player && !pd.player.photonView.isMine && pd.player.ground.GetComponent<Collider2D>().IsTouching(c)){
						return true;
					}
				}
			}
		}
		return false;
	}
	public System.Collections.Generic.List<PlayerData> GetStandingPlayers(){
		System.Collections.Generic.List<PlayerData> players = new System.Collections.Generic.List<PlayerData>();
		foreach(Collider2D c in GetComponentsInChildren<Collider2D>()){
			if(!c.isTrigger){
				foreach(PlayerData pd in GameManager.instance.GetLivingPlayers()){
					if(pd.player && pd.player.ground.trigger.IsTouching(c)){
						 // A player touching several solid colliders is added once for each.
						 players.Add(pd);
					}
				}
			}
		}
		return players;
	}

	[PunRPC]
	protected void SetOwnershipPrivate(int player, bool mega = false){
		oldOwner = ownedByPlayer;
		ownedByPlayer = player;
		// Restarts the ownership timer from this call; a running mega timer restarts only when
		// this change is itself mega.
		CancelInvoke(endOwnership);
		Invoke(endOwnership, ownershipTime);
		if(mega){
			CancelInvoke("EndMegaOwnership");
			MEGAOWNER = player;
			Invoke("EndMegaOwnership", ownershipTime);
		}

		if(photonView && NetworkManager.Online() && Time.time - lastSwappedOwner > 0.3f){
			PlayerData pd = GameManager.instance.GetPlayer(player);
			if(pd && pd.photonView.isMine && !NonLocalPlayerStanding()){
				photonView.TransferOwnership(PhotonNetwork.player);
			}
		}
	}
	
	public override void OnOwnershipTransfered(object[] viewAndPlayers){
		if(photonView && (PhotonView)viewAndPlayers[0] == photonView){
			lastSwappedOwner = Time.time;
		}
	}
	
	void EndMegaOwnership(){
		MEGAOWNER = -1;
	}

	protected virtual void EndOwnership(){
		oldOwner = ownedByPlayer;
		ownedByPlayer = -1;
	}

	public void ChangeOwner(int num){
		if(num!=ownedByPlayer){
			SetOwnership(num,false,true);
		}
	}
}
