/*
 * Bot brain that steers a tank through the fields of BotBrain. Update branches by state: in the
 * lobby it wiggles, with its tank dead it steers its afterlife target onto a random enemy, and
 * otherwise it flees unsafe ground, aims every frame, and every MAX_STAGGER seconds runs a
 * decision pass over shells, nearby enemies, lightning balls and mines before moving toward a
 * chosen target. Per-threat reactions are rolled once per encounter through SkillState, and
 * OnRoundStarted resets them with the movement target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TANKS
{
	public class TorsaZo : BotBrain
	{
		private float deathTargetTimer;
		private float deathTargetRadius;
		private readonly float deathTargetRadiusMin = 0.75f;
		private readonly float deathTargetRadiusMax = 5f;
		private PlayerData deathTargetPlayer;
		private AfterlifeTarget deathTarget;
		/// <summary>
		/// One roll per encounter: INACTIVE means not yet rolled, ACTIVE means the chance
		/// succeeded, IGNORE means it failed or was used; the state returns to INACTIVE after a
		/// pass with no such threat.
		/// </summary>
		protected enum SkillState
		{
			INACTIVE,
			ACTIVE,
			IGNORE
		}
		private Vector2 movementTarget;
		private float lastTargetSwitchTime;
		private const float TARGET_SWITCH_TIME_CAP = 3f;
		private const float SHELL_DANGER_RADIUS = 20f;
		private const float SQUANCH_RADIUS = 6f;
		private const float LIGHTNING_BALL_RADIUS = 10f;
		private const float MINE_RADIUS = 10f;

		private float moveDelay;

		private float nextWoggleTime;

		[Range(0f, 2f)]
		public float moveDelayMin;
		[Range(0f, 2f)]
		public float moveDelayMax;
		[Range(0f, 2f)]
		public float escapeDelayMin;
		[Range(0f, 2f)]
		public float escapeDelayMax;

		[Range(0f, 1f)]
		public float shatterChance = 0;
		[Range(0f, 1f)]
		public float dodgeChance = 0;
		[Range(0f, 1f)]
		public float squashChance = 0;

		[Range(0f, 1f)]
		public float minHeightTarget = 0;
		protected SkillState shatterState;
		protected SkillState squashState;
		protected SkillState dodgeState;

		/// <summary>
		/// Seconds until the next decision pass; the random start value spreads several bots over
		/// different frames.
		/// </summary>
		private float staggeredUpdate;
		private const float MAX_STAGGER = 0.05f;
		private const int MOVE_TARGETS = 12;

		private void Start()
		{
			Random.InitState(Environment.TickCount);
			deathTargetRadius = Random.Range(deathTargetRadiusMin, deathTargetRadiusMax);

			nextWoggleTime = GetNextWoggleTime();

			staggeredUpdate = Random.value * MAX_STAGGER;
		}

		/// <summary>
		/// RandomFloat times 4.5 plus 0.5 seconds from now; a RandomFloat of 0.5 gives 2.75 s.
		/// </summary>
		protected float GetNextWoggleTime() => Time.time + GameManager.instance.RandomFloat() * 4.5f + 0.5f;

		/// <summary>
		/// Linear pick between minimum and maximum: with 0.2 and 1.0 and a roll of 0.5 the delay is
		/// 0.6 s.
		/// </summary>
		protected float GetTargetSwitchDelay() => GameManager.instance.RandomFloat() * (moveDelayMax - moveDelayMin) + moveDelayMin;

		protected float GetEscapeDelay() => GameManager.instance.RandomFloat() * (escapeDelayMax - escapeDelayMin) + escapeDelayMin;

		protected bool ShouldShatter() => GameManager.instance.RandomFloat() < shatterChance;

		protected bool ShouldSquash() => GameManager.instance.RandomFloat() < squashChance;

		protected bool ShouldDodge() => GameManager.instance.RandomFloat() < dodgeChance;

		protected override void OnRoundStarted()
		{
			base.OnRoundStarted();

			lastTargetSwitchTime = Time.time;
			movementTarget = PickMovementTarget();
			moveDelay = GetTargetSwitchDelay();
			dodgeState = SkillState.INACTIVE;
			squashState = SkillState.INACTIVE;
			shatterState = SkillState.INACTIVE;
		}

		private void Update()
		{
			if (GameManager.LobbyActive())
            {
				//WaitInLobby
				if (!data.player)
                {
					return;
                }

				// Grounded, the axis decays by 10 percent per frame until the woggle time, when it
				// becomes a full push in a direction set by Flipped; airborne, any partial value
				// is replaced by a random full push.
				if (data.player.ground.grounded)
                {
					horizontalAxis *= 0.9f;

					if (Time.time > nextWoggleTime)
                    {
						horizontalAxis = data.player.Flipped() ? 1 : -1;

						nextWoggleTime = GetNextWoggleTime();
                    }
                }
                else
                {
					if (Mathf.Abs(horizontalAxis) < 1)
                    {
						horizontalAxis = GameManager.instance.RandomFloat() > 0.5f ? -1 : 1;
					}
                }

				return;
            }

			if (!data.player)
			{
				UpdateDeathTarget();
				return;
			}

			// Escaping unsafe ground takes priority over everything else, and the stagger timer
			// does not count down meanwhile.
			if (!IsSafe(data.player.transform.position))
			{
				AutoMove(FindSafety());

				return;
			}

			// The decision pass is skipped when AutoAim reports firing, though the stagger timer
			// is still reset.
			bool firing = AutoAim();
			if (staggeredUpdate <= 0)
			{
				staggeredUpdate = MAX_STAGGER;
				if (!firing)
				{
					bool dodging = false;
					bool shattering = false;
					foreach (var shell in GetOtherShells())
					{
						// Shells within 20 units that IsThreat accepts. If airborne with ammo and
						// the shell lies more than 165 degrees from the tank's up, roughly
						// straight below, the bot may fire to shatter it; otherwise it may evade.
						// A failed roll breaks out, so the remaining shells go unchecked this
						// pass.
						if (Vector2.Distance(shell.transform.position, data.player.transform.position) < SHELL_DANGER_RADIUS && IsThreat(shell))
						{
							if (!data.player.ground.grounded && data.player.ammo > 0 && Mathf.Abs(Vector2.SignedAngle(data.player.transform.up, shell.transform.position - data.player.transform.position)) > 165f && data.player.ammo > 0)
							{
								shattering = true;
								if (shatterState == SkillState.INACTIVE)
								{
									shatterState = ShouldShatter() ? SkillState.ACTIVE : SkillState.IGNORE;
								}

								if (shatterState == SkillState.ACTIVE)
								{
									TapFire();
									shatterState = SkillState.IGNORE;
								}
								else
								{
									break;
								}
							}
							else
							{
								dodging = true;
								if (dodgeState == SkillState.INACTIVE)
								{
									dodgeState = ShouldDodge() ? SkillState.ACTIVE : SkillState.IGNORE;
								}

								if (dodgeState == SkillState.ACTIVE)
								{
									AutoEvade(shell.transform.position);
									return;
								}
								else
								{
									break;
								}
							}
						}
					}

					// Rolls are cleared only when no threat of that kind was seen this pass, so a
					// fresh encounter gets a new roll.
					if (!dodging)
						dodgeState = SkillState.INACTIVE;
					if (!shattering)
						shatterState = SkillState.INACTIVE;

					bool squashing = false;
					if (!data.player.ground.grounded)
					{
						foreach (var player in GetOtherPlayers())
						{
							if (data.IsFriendly(player.data))
							{
								continue;
							}
							// An enemy within SQUANCH_RADIUS and more than 120 degrees from up,
							// below the airborne tank, may be landed on by moving to its position.
							if (Vector2.Distance(data.player.transform.position, player.transform.position) < SQUANCH_RADIUS && Mathf.Abs(Vector2.SignedAngle(data.player.transform.up, player.transform.position - data.player.transform.position)) > 120f)
							{
								squashing = true;
								if (squashState == SkillState.INACTIVE)
								{
									squashState = ShouldSquash() ? SkillState.ACTIVE : SkillState.IGNORE;
								}

								if (squashState == SkillState.ACTIVE)
								{
									AutoMove(player.transform.position);
									return;
								}
								else
								{
									break;
								}
							}
						}
					}

					if (!squashing)
						squashState = SkillState.INACTIVE;

					// Foreign non-inert lightning balls, then active mines, within 10 units switch
					// the target to the farthest safe point away, a mine overriding a ball.
					// lastTargetSwitchTime is kept, so the escape delay counts from the last
					// regular switch and the bot may move at once.
					foreach (var ball in GameManager.instance.botHelper.levelLightningBalls)
					{
						if (ball != null && ball.owner != data.playerNum && ball.currentState != LightningBall.LightningState.inert)
						{
							if (Vector2.Distance(ball.transform.position, data.player.transform.position) < LIGHTNING_BALL_RADIUS)
							{
								movementTarget = PickMovementTargetAwayFrom(ball.transform.position);

								moveDelay = GetEscapeDelay();
								break;
							}
						}
					}

					foreach (var mine in MinePhysicsObject.mines)
					{
						if (mine != null && mine.active)
						{
							if (Vector2.Distance(mine.transform.position, data.player.transform.position) < MINE_RADIUS)
							{
								movementTarget = PickMovementTargetAwayFrom(mine.transform.position);

								moveDelay = GetEscapeDelay();
								break;
							}
						}
					}

					// A new target comes on arrival within 2 units or after 3 s plus moveDelay;
					// the bot then stands still for moveDelay before heading there.
					if (Vector2.Distance(movementTarget, data.player.transform.position) < 2f || (Time.time - lastTargetSwitchTime) > TARGET_SWITCH_TIME_CAP + moveDelay)
					{
						movementTarget = PickMovementTarget();
						lastTargetSwitchTime = Time.time;
						moveDelay = GetTargetSwitchDelay();
					}

					if (Time.time > (lastTargetSwitchTime + moveDelay))
					{
						AutoMove(movementTarget);
					}
					else
					{
						horizontalAxis = 0;
					}
				}
			}
			else
			{
				staggeredUpdate -= Time.deltaTime;
			}
		}

		private void LateUpdate()
		{
			ResetButtons();
		}

		/// <summary>
		/// With crates present and RandomFloat below 0.8, a random crate; otherwise, below 0.2, a
		/// random other player; else a random point in the level.
		/// </summary>
		protected Vector2 PickMovementTarget()
		{
			List<Vector2> potentialTargets = new List<Vector2>();

			if (ItemCrate.crateList.Count > 0 && GameManager.instance.RandomFloat() < 0.8f)
			{
				return ItemCrate.crateList[GameManager.instance.random.Next(0, ItemCrate.crateList.Count)].transform.position;
			}

			List<Player> players = GetOtherPlayers();
			if (players.Count > 0 && GameManager.instance.RandomFloat() < 0.2f)
			{
				return players[GameManager.instance.random.Next(0, players.Count)].transform.position;
			}

			return GetRandomSafePoint();
		}

		/// <summary>
		/// Casts 12 rays 15 degrees apart, from 90 to 255 degrees past the danger direction,
		/// covering the half facing away. With danger straight right the rays run from up through
		/// left to below-left. The safe terrain hit farthest from the danger wins; with none, the
		/// current position is returned.
		/// </summary>
		protected Vector2 PickMovementTargetAwayFrom(Vector2 danger)
		{
			Vector2 furthestPoint = data.player.transform.position;
			Vector2 direction = danger - (Vector2)data.player.transform.position;

			float angle = Mathf.Deg2Rad * (Vector2.SignedAngle(Vector2.right, direction) + 90);
			float maxDist = 0;

			for (int i = 0; i < MOVE_TARGETS; i++)
			{
				Vector2 radPos = new Vector2(Mathf.Cos(Mathf.PI * 2 * i / (MOVE_TARGETS * 2) + angle), Mathf.Sin(Mathf.PI * 2 * i / (MOVE_TARGETS * 2) + angle));
				RaycastHit2D hit = Physics2D.Raycast(data.player.transform.position, radPos, 100, terrainMask);
				if (hit.collider != null && IsSafe(hit.point))
				{
					float point = Vector2.Distance(danger, hit.point);
					if (point > maxDist)
					{
						furthestPoint = hit.point;
						maxDist = point;
					}
				}
			}

			return furthestPoint;
		}

		/// <summary>
		/// Inset by 10 per side when the level has a blast zone, then the lower bound rises by
		/// minHeightTarget of the height: y range 0–50 gives 10–40, and minHeightTarget 0.5 lifts
		/// the minimum to 25.
		/// </summary>
		protected Vector2 GetRandomSafePoint()
		{
			float limit = GameManager.instance.botHelper.levelHasBlastZone ? 10f : 0f;

			float toMinX = TerrainManager.instance.xMin + limit;
			float toMinY = TerrainManager.instance.yMin + limit;
			float toMaxX = TerrainManager.instance.xMax - limit;
			float toMaxY = TerrainManager.instance.yMax - limit;
			float yDif = toMaxY - toMinY;
			toMinY += yDif * minHeightTarget;
			return new Vector2((GameManager.instance.RandomFloat() * (toMaxX - toMinX)) + toMinX, (GameManager.instance.RandomFloat() * (toMaxY - toMinY)) + toMinY);
		}

		/// <summary>
		/// Caches the AfterlifeTarget on first use. Once ready, it steers straight toward the
		/// chosen enemy; within deathTargetRadius it fires, rerolls the radius between 0.75 and 5
		/// and picks a new enemy. A missing or tankless target triggers a new pick.
		/// </summary>
		private void UpdateDeathTarget()
		{
			if(data && data.deathTarget)
			{
				if (!deathTarget)
				{
					deathTarget = data.deathTarget.GetComponent<AfterlifeTarget>();
                }

				if (deathTarget.ready)
				{
					if (deathTargetPlayer && deathTargetPlayer.player)
					{
						if (Vector2.Distance(deathTargetPlayer.player.transform.position, data.deathTarget.transform.position) <= deathTargetRadius)
						{
							TapFire();
                            Random.InitState(Environment.TickCount);
                            deathTargetRadius = Random.Range(deathTargetRadiusMin, deathTargetRadiusMax);
                            RandomizeDeathTargetPlayer();
						}
						else
						{
                            Vector3 dir = (deathTargetPlayer.player.transform.position - data.deathTarget.transform.position).normalized;
                            horizontalAxis = dir.x;
                            verticalAxis = dir.y;
                        }
					}
                    else
                    {
                        RandomizeDeathTargetPlayer();
                    }
				}
				else
				{
					horizontalAxis = verticalAxis = 0;
				}
			}
		}

		/// <summary>
		/// Living, non-friendly players other than this one; with none, the previous target is
		/// kept.
		/// </summary>
		private void RandomizeDeathTargetPlayer()
		{
			List<PlayerData> players = new List<PlayerData>();
			foreach (PlayerData candidate in GameManager.instance.GetLivingPlayers())
			{
				if (candidate != data && !candidate.IsFriendly(data))
				{
					players.Add(candidate);
				}
			}
			if (players.Count > 0)
				deathTargetPlayer = players[GameManager.instance.random.Next(0, players.Count)];
		}
	}
}
