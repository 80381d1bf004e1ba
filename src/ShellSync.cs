using System.Collections;
using UnityEngine;

/// <summary>
/// Keeps remote copies of a shell on the owner's path. The owner streams position and velocity;
/// a copy moves its shell to where that packet says the shell is now (the packet's position
/// carried forward by its velocity over half the ping), blending over a few physics steps rather
/// than jumping, and lets its own physics fly the shell in between.
/// </summary>
public class ShellSync : Photon.PunBehaviour
{
    Rigidbody2D rb;

    /// <summary>
    /// Seconds a correction is spread over.
    /// </summary>
    public float blendTime = 0.1f;
    /// <summary>
    /// Corrections smaller than this are left to the physics.
    /// </summary>
    public float minCorrection = 0.05f;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        if (!NetworkManager.Online())
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Called by the owner right after launching the shell: sends the launch state at once so the
    /// copies start on the right path instead of waiting for the next stream packet.
    /// </summary>
    public void SyncExtrapolated()
    {
        if (NetworkManager.Online() && photonView.isMine && rb != null)
        {
            photonView.RPC("SyncExtrapolatedPrivate", PhotonTargets.Others, (Vector2)transform.position, rb.velocity);
        }
    }

    [PunRPC]
    void SyncExtrapolatedPrivate(Vector2 position, Vector2 velocity)
    {
        Extrapolate(position, velocity);
    }

    /// <summary>
    /// Write and read order must match: position, velocity.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting && photonView.isMine)
        {
            stream.SendNext((Vector2)transform.position);
            stream.SendNext(rb != null ? rb.velocity : Vector2.zero);
        }
        else if (!photonView.isMine)
        {
            Vector2 position = (Vector2)stream.ReceiveNext();
            Vector2 velocity = (Vector2)stream.ReceiveNext();
            Extrapolate(position, velocity);
        }
    }

    void Extrapolate(Vector2 position, Vector2 velocity)
    {
        if (rb == null || !gameObject.activeInHierarchy)
        {
            return;
        }
        // The packet is half a round trip old when it lands.
        float lag = PhotonNetwork.GetPing() * 0.0005f;
        Vector2 predicted = position + velocity * lag;
        rb.velocity = velocity;

        StopAllCoroutines();
        if (Vector2.Distance(rb.position, predicted) > minCorrection)
        {
            StartCoroutine(Blend(predicted));
        }
    }

    /// <summary>
    /// Moves the shell onto the predicted path a little each physics step; the target moves on
    /// with the shell's velocity meanwhile, so the shell ends up on the owner's path.
    /// </summary>
    IEnumerator Blend(Vector2 predicted)
    {
        float t = 0;
        while (t < 1)
        {
            yield return new WaitForFixedUpdate();
            predicted += rb.velocity * Time.fixedDeltaTime;
            t += Time.fixedDeltaTime / Mathf.Max(blendTime, 0.0001f);
            rb.position = Vector2.Lerp(rb.position, predicted, Mathf.Clamp01(t));
        }
    }
}
