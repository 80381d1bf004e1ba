/*
 * Holds player tuning numbers as a ScriptableObject asset, so several objects can share one set of
 * values edited in the inspector. Fields are plain public values grouped under Header attributes.
 * The class has no methods and applies none of these values itself.
 */
using UnityEngine;

/// <summary>
/// CreateAssetMenu adds an entry to the Assets &gt; Create menu; new assets are named Data by
/// default, and order 1 sets the entry's place in that menu.
/// </summary>
[CreateAssetMenu(fileName = "Data", menuName = "", order = 1)] // Remove this if you want to use this as component
public class PlayerOptions : ScriptableObject {
        /// <summary>
        /// Field initializers only seed newly created assets; an existing asset keeps its
        /// serialized values, so changing a default here does not change it. Field names are the
        /// serialization keys, so renaming one drops the value saved in the asset.
        /// </summary>
        [Header("Moving")]
        public float walkForce = 5000;
        public float iceWalkForce = 1000;
        public float fastWalkForce = 12000;
        public float fourWheelDriveForceMultiplier = 1;
        public float fourWheelDriveMagnitudeThreshold = 1;
        public float fourWheelDriveForceMultiplierFast = 3;

        /// <summary>
        /// Defaults to zero, unlike most neighbouring values.
        /// </summary>
        public float coyoteJumpTime = 0;

        [Header("Jumping")]
        public float jumpForce = 475;
        public float shortJumpForce = 1150;
        public float doubleJumpForce = 1300;
        public float doubleJumpVelocityMin = 0.5f;
        public float longJumpWindow = 0.09f;
        public float superSpinJumpForce = 100;
        public float jetpackForce = 20f;
        public float springForceMultiplier = 0.1f;
        /// <summary>
        /// Declared int, so the inspector accepts only whole numbers here.
        /// </summary>
        public int maxSpringFrames = 10;
        public float springJumpSquatAdd = 0.06f;

        [Header("Bouncing")]
        public float bounceDotThreshold = 0.25f;
        public float bounceVelocityThreshold = 12f;
        /// <summary>
        /// These curve fields have no initializer, so their shape comes only from what is set on
        /// the asset.
        /// </summary>
        public AnimationCurve bounceDampenCurve;
        public float bounceCap = 45f;
        public float targetBumpForce = 100f;

        [Header("Landing")]
        public float enterGravityForce = 1.5f;
        public int gravCancelFrames = 4;
        public int glompFrames = 4;
        /// <summary>
        /// glompFramesOnline has no initializer, so a new asset gets 0 here while glompFrames gets
        /// 4; flipDelay below behaves the same way.
        /// </summary>
        public int glompFramesOnline;
        public float glompFlushWait = 0.8f;

        [Header("Pivoting")]
        [Range(0,0.5f)]
        public float flipImmobilizeRatio = 0.5f;
        public float flipSpeed = 4f;
        public float superFlipSpeed = 8f;
        public float flipDelay;

        [Header("Spinning")]
        public float spinForce = 1250;
        public float spinForceGround = 6000;
        public float superSpinForce = 1000;
        public float superSpinAirJumpForce = 1000;
        public float superSpinBounceForce = 1000;
        public float superSpinForceReduced = 500;
        public float spinWindowSmash = 0.2f;
        public float spinWindowLaunch = 0.05f;
        public float smashWindowController = 0.08f;
        public float smashWindowKeyboard = 0.05f;
        public int superSpinFrames = 5;
        public float maxSpin = 350;

        /// <summary>
        /// The Cough variants of shoot and recoil force have no initializer and start at zero,
        /// while the plain values default to 1800 and 450.
        /// </summary>
        [Header("Shooting")]
        public float shootForce = 1800;
        public float shootForceCough;
        public float recoilForce = 450;
        public float recoilForceCough;
        public float recoilForceSlideBig = 1700;
        public float recoilForceSlideSmall = 500;
        public AnimationCurve momentumShotDotCurve;
        public AnimationCurve momentumShotVelocityCurve;
        public float maxChargeShotRecoil = 1.3f;
        public float shellVelocity = 35;
        public float aimSpeed = 400f;
        public float aimDelay = 0.06f;
        public float cannonAngleChange = 140;
        public float cooldown = 0.4f;
        public float reloadTime = 1f;
        public float movementAngleMargin = 40f;
        public float flipMargin = 0.8f;
        public float chargeTimeStart = 0.2f;
        public float chargeTimeEnd = 0.5f;
        public float chargeTimeClimax = 1.5f;
        public float chargeShotVelocity = 55;

        [Header("Sliding")]
        public float noClipMinVel = 12;
        public float slideBoost = 1200f;
        public float slideBoostThreshold = 10;

        [Header("Suspension")]
        public float maxSuspensionHeight = 0.7f;
        public float idealSuspensionHeight = 0.5f;
        public float suspensionRaiseSpeed = 0.2f;
        public float suspensionLowerSpeed = 0.1f;
        public float suspensionStrength = 60;
        public float slippySuspensionStrength = 10;
        public float wheelHeight = 5f;
        public float wheelOffset = 3f;
        public AnimationCurve suspensionDampenCurve;

        /// <summary>
        /// Drag defaults differ widely, 8.5 normally versus 1 on ice; the slip and water drags have
        /// no initializer and start at zero.
        /// </summary>
        [Header("Drag")]
        public float defaultDrag = 8.5f;
        public float iceDrag = 1f;
        public float iceWalkVelocityDampen = 0.04f;
        public float jumpDrag = 0;
        public float slipDrag;
        public float waterDrag;
        public float waterDragGrounded;
        public float waterDragSlipping;
        public float waterAngularDrag;
        public float waterVelocityDampen;
        public float cornerDragInternal = 0.012f;
        public float cornerDragExternal = 0.012f;
        public float cornerDragInternalFastEngine = 0.12f;
        public float cornerDragExternalFastEngine = 0.12f;
        public float cornerDragLerp = 0.3f;
        public float angularDrag = 4;
        public AnimationCurve angularDragCurve;

        [Header("Gravity")]
        public float rigidGrav = 6;
        public float defaultDrav = 310;
        public float stickyGrav = 1600;
        public float stickyGravFastEngine;
        public float stickyGravDeadEngine = 190;
        public float waterGrav = 4;
        public float slipGravUp = 4f;
        public float slipGravDown = 8f;
        public float slideGravScale = 190;
        public float slideGravInertia = 0.1f;
        public float slideVelThreshold = 11;
        public float enterGravVelThreshold;
        public float skipForce;

        [Header("Settings")]
        public float meteorTime = 0.5f;
        public float meteorDot = 0.2f;
        public float inertia = 0.6131734f;
        /// <summary>
        /// The two centre-of-mass defaults differ only on Y: -0.41 when static versus 0.15 when
        /// spinning.
        /// </summary>
        public Vector3 staticCenterOfMass = new Vector3(0, -0.41f, 0);
        public Vector3 spinningCenterOfMass = new Vector3(0,0.15f,0);
        public float centerOfMassLerpMultiplier = 1;

        [Header("Bump and Stun")]
        public float bumpForce = 800;
        public float buoyancyThreshold;
        public float playerBoopForce = 950;
        public float knockbackMinimum;
        public float knockbackMinimumAerial;
        public float collisionUpBoopMinimum;
        public float counterForceCoef = 0.9f;
        public float minHitStunTime;
        public float maxHitStunTime;
        public float maxHitVelocity;
        public float bumpVelocityThreshold;
        public float bumpAngleThreshold;
        public float bumpSignificantVelocity;
        public int maxBoosts = 2;
        public float regenHealthRate = 1;
        public float minSkipVel = 15;
        public float maxSkipAngle = 20;
        public float maxSkipVelAngle = 30;
        public float invincibleDecayTime = 0.8f;
        public float invincibleVisualFrequency = 9f;
        public float targetSquanchDot;

        [Header("Shenanigans")]
        public float slowShellCoef = 0.5f;
        public float spookyShellDrag = 2f;
        public float spookyShellTime = 10f;
        public float lobberFalloff = 0.6f;
        public float lobberGravity = 6;
        public float lobberFuseTime = 2f;
        public float lobberDrag = 1;
        public float stickyFuseTime = 2f;
        public float bigScale = 0.25f;
        public float smallScale = 0.05f;
        public float maxBalanceScale = 0.3f;
        public float minBalanceScale = 0.04f;
        public AnimationCurve homingShellCurve;
        public float homingShellmax = 5;
        public float homingShellmin = 1;

        /// <summary>
        /// Rumble values come in intensity and time pairs, except the curve and charge entries,
        /// which have an intensity only.
        /// </summary>
        [Header("Rumbles")]
        public float r_deathIntensity = 1;
        public float r_deathTime = 0.6f;

        public float r_bounceIntensity = 0.5f;
        public float r_bounceTime = 0.2f;

        public float r_shootIntensity = 0.75f;
        public float r_shootTime = 0.25f;

        public float r_boopIntensity = 0.6f;
        public float r_boopTime = 0.2f;

        public float r_killIntensity = 0.8f;
        public float r_killTime = 0.4f;

        public float r_grappleIntensity = 0.2f;
        public float r_grappleTime = 0.25f;

        public float r_itemIntensity = 0.3f;
        public float r_itemTime = 0.25f;

        public float r_squanchIntensity = 1;
        public float r_squanchTime = 0.4f;

        public float r_curveIntensity = 0.5f;

        public float r_chargeIntensity = 0.3f;

        /// <summary>
        /// The fail-safe fields have no initializers and start at zero in a new asset.
        /// </summary>
        [Header("PhysicsFailSafe")]
        public float failSafeCheckRadius;
        public int failSafeFrames;

        /// <summary>
        /// These two torque fields come before the WindmillGarbage header, so the inspector lists
        /// them under PhysicsFailSafe, because a Header applies to the field that follows it.
        /// </summary>
        public float windmillGlorpTorque_min;
        public float windmillGlorpTorque_max;
        [Header("WindmillGarbage")]
        public float windmillGlorpTime = 0.5f;
        /// <summary>
        /// The min and max defaults are 4 and 8; nothing here keeps min below max.
        /// </summary>
        public float windmillGravMultiplier_min = 4f;
        public float windmillGravMultiplier_max = 8f;
        public AnimationCurve windmillGlorpCurve;
}
