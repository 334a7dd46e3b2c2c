/*
 * Controls the swinging player ball: spawning with an effect, grabbing the nearest target with a
 * spring rope, releasing, dying when out of bounds, and finishing the level. Awake splits two
 * roles. A real player, with no balancingHook, registers as the single static instance, restores
 * camera settings and spawns. A decorative player hooks to balancingHook one frame later. Update
 * tracks the closest target, turns press and release into Grab and Ungrab, and redraws the rope.
 * Collisions spin the ball along surfaces and pass finish-line contacts to checkFinish, whose
 * success slows time, zooms the camera and shows the end screen.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;
using UnityEngine.EventSystems;
using static AlreNor.Services.GameTools.Easings;
using Com.LuisPedroFonseca.ProCamera2D;
using AlreNor.Services.DevTools;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.GameTools.FeedbackHaptic;
using AlreNor.Tools.Extensions;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Current real player; a newly awakened real player destroys the previous one and takes its
    /// place.
    /// </summary>
    public static PlayerController player;

    /// <summary>
    /// Camera defaults captured by the first real player so that later players can reset focus and
    /// boundaries from them.
    /// </summary>
    public static float initialCameraZoom;
    public static float initialBoundary;
    public static Camera camera;
    public static ProCamera2DForwardFocus forwardFocus;
    public static float initialForwardFocus = 1;
    public static float initialForwardFocusSmoothness = 0.5f;

    /// <summary>
    /// Time.time of the last rope impulse, used to rate-limit the upward push in Ungrab.
    /// </summary>
    private float lastImpulse;

    public Vector2 startingPos = Vector2.zero;

	[Header("Spawn")]
    public GameObject spawnFX;

    [Header("Other controllers")]
    public PlayerAnimationController animationController;

	[Header("Rope Impulse")]
    public bool ropeImpulseActive = true;
    /// <summary>
    /// Upward impulse added on release, at most once per ropeImpulseCooldown seconds.
    /// </summary>
    public float ropeImpulseForce = 0.05f;
    public float ropeImpulseCooldown = 0.5f;

    public Target closestTarget { get; private set; }
    public Target hookedTarget { get; private set; }
    public SpriteRenderer finishLine { get; private set; }
    [Header("Misc")]
    public float cameraZoomOnEndGame;
    public Transform _t { get; private set; }
    public Rigidbody2D _rb { get; private set; }
    public Rigidbody2D balancingHook;
    public bool isReal { get; private set; }
    public int deathCount { get; private set; }

    [Range(0.0f, 1.0f)]
    public float timeToSpawn = 0.75f;
    [Range(0.0f, 1.0f)]
    public float growthDuration = 0.25f;
    public List<Target> targets = new List<Target>();
    public GameObject confettisPrefab;
    /// <summary>
    /// Deaths needed before the skip button may show; OnValidate keeps it at least 1.
    /// </summary>
    public int nbOfDeathBeforeSkip = 5;
    public float angularMultiplier = 1;
    private CircleCollider2D _collider;
    private SpringJoint2D _joint;
    private LineRenderer _lineRd;
    private TrailRenderer _trailRd;
    private Vector2 finishSize;
    private bool finished;
    private bool canRespawn = true;
    private bool canGrap;
    private float initialScale;

    void OnValidate() {
        if (nbOfDeathBeforeSkip <= 0) {
            nbOfDeathBeforeSkip = 1;
        }
    }
    void Awake()
    {
        // A player with a balancingHook is decorative: it hangs from that hook and never registers
        // as the main player.
        this.isReal = this.balancingHook == null;
        this._t = this.transform;
        this._rb = this.GetComponent<Rigidbody2D>();
        this._collider = this.GetComponent<CircleCollider2D>();
        this._joint = this.GetComponent<SpringJoint2D>();
        this._lineRd = this.GetComponent<LineRenderer>();
        // Needs a child named Trail; that trail is detached and replaced on every spawn.
        this._trailRd = this.transform.Find("Trail").GetComponent<TrailRenderer>();
        this.UpdateSkin(true);
        if (this.isReal) {
            // Read only while the static camera is unset, so later players reuse the first
            // captured values instead of a zoomed state.
            if (PlayerController.camera == null) {
                PlayerController.camera = ProCamera2D.Instance.GetComponent<Camera>();
                PlayerController.initialCameraZoom = PlayerController.camera.orthographicSize;
                PlayerController.forwardFocus = PlayerController.camera.GetComponent<ProCamera2DForwardFocus>();
                PlayerController.initialForwardFocus = PlayerController.forwardFocus.LeftFocus;
                PlayerController.initialForwardFocusSmoothness = PlayerController.forwardFocus.TransitionSmoothness;
                PlayerController.initialBoundary = GameManager.Instance.levelManager.cameraBoundariesSetter.topBoundary;
            }
            if (PlayerController.player != null) {
                Object.Destroy(PlayerController.player.gameObject);
                PlayerController.player = null;
            }
            // An object named Spawn, if present, overrides startingPos and is then removed.
            var existingSpawn = GameObject.Find("Spawn");
            if (existingSpawn != null) {
                this.startingPos = existingSpawn.transform.position;
                Object.Destroy(existingSpawn);
            }
            GameManager.Instance.uiManager.pauseButton.SetActive(true);
            this.initialScale = this._t.localScale.x;
            this.deathCount = 0;
            this.Spawn();
            ProCamera2D.Instance.AddCameraTarget(_t, 1f, 1f, 0f, new Vector2());
            // Resets forward focus, which ZoomOnPlayer zeroes at the end of a level, and the
            // stored vertical boundaries, with the bottom mirrored from the top.
            PlayerController.forwardFocus.LeftFocus = PlayerController.initialForwardFocus;
            PlayerController.forwardFocus.RightFocus = PlayerController.initialForwardFocus;
            PlayerController.forwardFocus.TransitionSmoothness = PlayerController.initialForwardFocusSmoothness;
            GameManager.Instance.levelManager.cameraBoundariesSetter.topBoundary = PlayerController.initialBoundary;
            GameManager.Instance.levelManager.cameraBoundariesSetter.botBoundary = -PlayerController.initialBoundary;
            this.targets = Object.FindObjectsOfType<Target>().ToList();
            this.finishLine = Object.FindObjectOfType<FinishScript>().GetComponent<SpriteRenderer>();
            this.finishSize = this.finishLine.size;
            PlayerController.player = this;
            GameManager.Instance.uiManager.HideSkipButton();
        } else {
            // The decorative player grabs its hook one frame after Awake rather than immediately.
            Sequence.Create().AddFrameDelay(1)
                .AddAction(Grab)
                .Run();
        }
    }
    void Start() {
        this.UpdateSkin();
    }

    /// <summary>
    /// Applies the selected skin's animator, plus the falling sprite when called from Awake; it
    /// does nothing when no skin is selected.
    /// </summary>
    void UpdateSkin(bool firstFrame = false) {
        var skin = GameManager.Instance.shopManager.selected;
        if (skin == null) {
            return;
        }
        if (firstFrame) {
            this.GetComponent<SpriteRenderer>().sprite = skin.GetFallinSprite();
        }
        var anim = this.GetComponent<Animator>();
        anim.runtimeAnimatorController = skin.GetAnimatorController();
    }

    /// <summary>
    /// Only the real player spawns. The body is parked 1000 units left of startingPos and made
    /// static while the spawn effect plays. After timeToSpawn of the effect's duration it is
    /// placed, reset, scaled up elastically from zero and set to Fall.
    /// </summary>
    void Spawn() {
        if (!this.isReal) {
            return;
        }
        // Releases any rope first; Ungrab ignores the call when nothing is hooked.
        this.Ungrab();
        GameManager.Instance.analyticsManager.SendStart();
        Extensions.SetTimeScale(1);
        GameManager.Instance.uiManager.ResetProgressBar(false);
        // Input is ignored until the delayed action sets canGrap again.
        this.canGrap = false;
        this._t.position = this.startingPos + new Vector2(-1000f, 0f);
        this._rb.bodyType = RigidbodyType2D.Static;
        GameObject fx = Instantiate(this.spawnFX, this.startingPos, Quaternion.identity);
        var main = fx.GetComponent<ParticleSystem>().main;
        Sequence.Create()
            .AddDelay(main.duration * this.timeToSpawn)
            .AddAction(() => {
                // The current trail is detached and destroyed after its own fade time, and a fresh
                // copy is created at the start position as a child of the ball.
                var trail = this._trailRd;
                trail.transform.parent = null;
                Destroy(trail.gameObject, trail.time);
                this.canGrap = true;
                this._rb.bodyType = RigidbodyType2D.Dynamic;
                this._t.SetScale(0f);
                this._t.position = this.startingPos;
                this._rb.velocity = Vector2.zero;
                this._t.rotation = Quaternion.identity;
                this._rb.angularVelocity = 0;
                Extensions.CountTo(0f, this.initialScale, this.growthDuration, (val) => {
                    this._t.SetScale(val);
                }, null, EasingFunctions.ElasticEaseOut);
                this._trailRd = Instantiate(this._trailRd, this._t.position, Quaternion.identity, this._t);
                // Re-arms death detection, which Update and OnTriggerStay2D turn off so one death
                // triggers only one respawn.
                this.canRespawn = true;
                this.animationController.SetState(PlayerState.Fall, true);
            }).Run();
    }

    void Update()
    {
        // After finishing, only the ball's facing follows its velocity.
        if (this.finished) {
            this.transform.up = this._rb.velocity.normalized;
            return;
        }

        // Draws the rope from the ball to the hooked target, or to balancingHook, and turns the
        // ball to face it.
        System.Action DrawRope = () => {
            if (this._lineRd.enabled) {
                Vector3 otherPos = this.isReal ? this.hookedTarget.transform.position : this.balancingHook.transform.position;
                this._lineRd.SetPositions(new Vector3[] { this._t.position, otherPos });
                this._t.up = (otherPos - this._t.position).normalized;
            }
        };

        if (this.isReal) {
            // Input is ignored while spawning, when the in-game canvas is hidden, or after
            // finishing.
            if (!this.canGrap || !GameManager.Instance.uiManager.inGameCanvas.activeInHierarchy || this.animationController.currentState == PlayerState.Finished) {
                return;
            }

            this.UpdateClosestTarget();

            // Leaving a 100-unit radius around the world origin counts as a death; canRespawn
            // makes it fire once per life.
            if (this._t.position.magnitude > 100) {
                if (this.canRespawn) {
                    this.canRespawn = false;
                    Respawn();
                }
                return;
            }

            if (Input.GetMouseButtonDown(0)) {
                // Presses over UI widgets don't touch the rope; releases over UI, or with no
                // active joint, are ignored too.
                if (Extensions.IsTouchOverUIObject(EventSystem.current)) {
                    DrawRope();
                    return;
                }
                this.Grab();
            } else if (Input.GetMouseButtonUp(0)) {
                if (Extensions.IsTouchOverUIObject(EventSystem.current) || !this._joint.enabled) {
                    DrawRope();
                    return;
                }
                this.Ungrab();
            }
            DrawRope();
        } else {
            DrawRope();
        }
    }

    /// <summary>
    /// Fixes the spring length at the current distance minus the anchor offset, so the ball stays
    /// where it is instead of being pulled in. For example, 5 units away with anchor (0, 0.5) gives
    /// a distance of 4.5.
    /// </summary>
    public void Grab() {
        this._joint.connectedBody = this.isReal ? this.closestTarget.rb : this.balancingHook.GetComponent<Rigidbody2D>();
        this._joint.autoConfigureDistance = false;
        this._joint.distance = Vector2.Distance(this._t.position, (this.isReal ? this.closestTarget.transform.position : this.balancingHook.transform.position)) - this._joint.anchor.magnitude;
        this._joint.enabled = true;
        this._lineRd.enabled = true;
        if (this.isReal) {
            this.closestTarget.MarkAsHooked();
            this.hookedTarget = this.closestTarget;
            FeedbackHapticHandler.Trigger(FeedbackHapticType.ImpactMedium);
        }
        this.animationController.SetState(PlayerState.Hook);
    }

    public void Ungrab() {
        // Only the real player with a hooked target and an active joint can release.
        if (this.hookedTarget == null || !this.isReal || !this._joint.enabled) {
            return;
        }
        this._joint.connectedBody = null;
        this._joint.enabled = false;
        this._lineRd.enabled = false;
        this.hookedTarget.MarkNormal();
        this.hookedTarget = null;
        // The released target returns to normal and the closest one is highlighted again.
        this.closestTarget.MarkAsClosest();

        // With a cooldown of 0.5, releasing at 3.0 s and again at 3.3 s pushes only the first
        // time.
        if (this.ropeImpulseActive && Time.time - this.lastImpulse > this.ropeImpulseCooldown) {
            this.lastImpulse = Time.time;
            this._rb.AddForce(Vector2.up * this.ropeImpulseForce, ForceMode2D.Impulse);
        }
        this.animationController.SetState(PlayerState.Roll);
    }

    public void AddTarget(Target t) {
        this.targets.Add(t);
    }

    /// <summary>
    /// Finds the nearest target by a linear scan and moves the closest highlight to it, never
    /// unmarking the hooked target. When the hooked target is itself the nearest, closestTarget
    /// points to it but no closest highlight is drawn. An empty list leaves closestTarget null.
    /// </summary>
    private void UpdateClosestTarget() {
        // The -1 is never compared, because the first target is taken while candidate is still
        // null.
        float minDistance = -1;
        Target candidate = null;
        foreach (Target t in this.targets) {
            float dist = Vector2.Distance(this._t.position, t.transform.position);
            if (candidate == null || dist < minDistance) {
                candidate = t;
                minDistance = dist;
            }
        }
        if (this.hookedTarget != null && candidate != this.closestTarget && this.closestTarget != this.hookedTarget) {
            this.closestTarget.MarkNormal();
        }
        if (candidate == this.hookedTarget) {
            this.closestTarget = candidate;
            return;
        }
        if (this.closestTarget != null && this.closestTarget != this.hookedTarget && this.closestTarget != candidate) {
            this.closestTarget.MarkNormal();
        }
        this.closestTarget = candidate;
        if (this.closestTarget != null) {
            this.closestTarget.MarkAsClosest();
        }
    }

    /// <summary>
    /// While the finish line is off-screen, shows the left or right edge arrow toward it, placed at
    /// the finish line's screen height.
    /// </summary>
    private void DrawFinishArrow() {
        var leftGo = GameManager.Instance.uiManager.leftArrowImg.gameObject;
        var rightGo = GameManager.Instance.uiManager.rightArrowImg.gameObject;
        bool isVisible = this.finishLine.isVisible;
        bool finishIsRight = this.finishLine.transform.position.x - Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.gameObject.transform.position.x > 0; 
        leftGo.SetActive(!isVisible && !finishIsRight);
        rightGo.SetActive(!isVisible && finishIsRight);
        if (!isVisible) {
            float y = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.GetComponent<Camera>().WorldToScreenPoint(this.finishLine.transform.position).y;
            if (finishIsRight) {
                rightGo.transform.SetPositionY(y);
            } else {
                leftGo.transform.SetPositionY(y);
            }
        }
    }

    /// <summary>
    /// A counted death first shows an interstitial when one is ready, with time frozen, and resumes
    /// either way. It then counts the death, may offer the skip button, reports progress and spawns
    /// again.
    /// </summary>
    private void Respawn(bool countDeath = true) {
        
        System.Action RespawnAction = () => {
            if (countDeath) {
                this.deathCount++;
                if (this.deathCount >= this.nbOfDeathBeforeSkip) {
                    if (AdsCenter.Instance.IsRewardedReady) {
                        GameManager.Instance.uiManager.ShowSkipButton();
                    } else {
                        // Without a rewarded ad ready, the count is held one below the limit so
                        // the next death checks again. With a limit of 5, the fifth death sets the
                        // count to 4 and the sixth tries again.
                        this.deathCount = this.nbOfDeathBeforeSkip - 1;
                    }
                }
            }
            GameManager.Instance.analyticsManager.SendRespawn(GameManager.Instance.uiManager.progressBar.fillAmount);
            this.Spawn();
        };

        if (!countDeath) {
            RespawnAction();
            return;
        }
        if (AdsCenter.Instance.IsInterstitialReady) {
            Extensions.SetTimeScale(0);
            GameManager.Instance.adsManager.ShowInterstitial().ThenInMainThread((shown) => {
                Extensions.SetTimeScale(1);
                RespawnAction();
            }).Catch((err) => {
                Extensions.SetTimeScale(1);
                RespawnAction();
            });
        } else {
           RespawnAction(); 
        }
    }

    private void OnTriggerEnter2D(Collider2D other) {
        // Touching a trigger named ForceFinish ends the level at once, without the finish-line
        // checks.
        if (other.gameObject.name == "ForceFinish") {
            this.Finish();
        }
    }

    private void OnTriggerStay2D(Collider2D other) {
        // Staying inside a CameraLimits trigger kills the ball only while it is not hooked.
        if (other.gameObject.name.StartsWith("CameraLimits") && this.hookedTarget == null && this.canRespawn) {
            this.canRespawn = false;
            this.Respawn(true);
        }
    }

    private void OnCollisionEnter2D(Collision2D other) {
        if (!this.finished) {
            this.animationController.SetState(PlayerState.Roll);
        }
        if (other.gameObject.name == "Finish") {
            // A first contact while moving downward is ignored here, but OnCollisionStay2D still
            // tests it on later frames.
            if (this._rb.velocity.y < 0) {
                return;
            }
            this.checkFinish(other);
        } else {
            this.SetRotation(other);
        }
    }

    private void OnCollisionStay2D(Collision2D other) {
        if (this.finished) {
            return;
        }
        if (other.gameObject.name == "Finish") {
            this.checkFinish(other);
        } else {
            this.SetRotation(other);
        }
    }

    /// <summary>
    /// Makes the ball roll along the surface. The contact normal is turned into a tangent, velocity
    /// is projected onto it, and its length times angularMultiplier becomes the spin, negative when
    /// moving right. For normal (0,1) and velocity (3,-1), the tangent is (1,0), the projection is
    /// 3, and the spin is -3 times the multiplier.
    /// </summary>
    void SetRotation(Collision2D collision) {
        if (collision.contacts != null && collision.contacts.Length > 0) {
            Vector2 normal = collision.contacts[0].normal;
            bool rightDir = this._rb.velocity.x > 0;
            Vector3 axis = new Vector2(rightDir ? normal.y : -normal.y, rightDir ? -normal.x : normal.x);
            Vector3 axisVelocity = Vector3.Project(this._rb.velocity, axis);            
            this._rb.angularVelocity = (axisVelocity).magnitude * this.angularMultiplier * (rightDir ? -1 : 1);
        }
    }

    /// <summary>
    /// Accepts a finish only from above the finish object and within a horizontal margin of size.x
    /// times scale.x plus size.y times scale.y around the finish line. For size (4,1), scale (1,1)
    /// and x=10, it accepts x from 5 to 15.
    /// </summary>
    private void checkFinish(Collision2D other) {
        if (this.finished) {
            return;
        }
        if (this._t.position.y < other.transform.position.y) {
            return;
        }
        var finishScale = this.finishLine.transform.localScale;
        if (
            this._t.position.x < this.finishLine.transform.position.x - (this.finishSize.y * finishScale.y + this.finishSize.x * finishScale.x) || 
            this._t.position.x > this.finishLine.transform.position.x + (this.finishSize.y * finishScale.y + this.finishSize.x * finishScale.x)
        ) {
            return;
        }
        this.Finish(other);
    }

    /// <summary>
    /// Freezes progress and UI buttons, faces the ball along its velocity, and eases time scale
    /// from 1 to 0.05 over one second. After one more real-time second it restores normal time and
    /// shows the end screen.
    /// </summary>
    private void Finish(Collision2D other = null) {
        this.finished = true;
        GameManager.Instance.uiManager.updateProgressBar = false;
        GameManager.Instance.uiManager.pauseButton.SetActive(false);
        GameManager.Instance.uiManager.HideSkipButton();

        this._rb.angularVelocity = 0;
        this.transform.up = this._rb.velocity.normalized;
        GameObject fx = Instantiate(this.confettisPrefab);
        // Confetti lands two frames' worth of travel ahead of the ball.
        fx.transform.position = (Vector2)this.transform.position + this._rb.velocity * 2 * Time.deltaTime;
        fx.transform.up = this._rb.velocity.normalized;

        Extensions.CountTo(1, 0.05f, 1, (val) => {
            Extensions.SetTimeScale(val);
        }, () => {
            Sequence.Create()
                .AddRealTimeDelay(1f)
                .AddAction(() => {
                    Extensions.SetTimeScale(1);
                }).AddAction(GameManager.Instance.uiManager.ShowEndGame)
                .Run();
        }, EasingFunctions.CircularEaseOut);

        if (other != null) {
            // A child named FX on the finish object is switched on only when the finish came from
            // a collision.
            Transform fxTransform = other.gameObject.transform.Find("FX");
            if (fxTransform != null) {
                fxTransform.gameObject.SetActive(true);
            }
        }
        this.ZoomOnPlayer();
        this.Ungrab();
        this.animationController.SetState(PlayerState.Finished, true);
        GameManager.Instance.uiManager.levelClearedText.gameObject.SetActive(true);
        GameManager.Instance.adsManager.ShowRatePopup();
        GameManager.Instance.analyticsManager.SendEnd(false);
    }

    /// <summary>
    /// Turns off forward look-ahead and eases the orthographic size from the stored initial zoom to
    /// cameraZoomOnEndGame over 0.5 s. It also widens the vertical bounds by up to 10 units each
    /// way.
    /// </summary>
    private void ZoomOnPlayer() {
        forwardFocus.LeftFocus = 0;
        forwardFocus.RightFocus = 0;
        forwardFocus.TransitionSmoothness = 0.25f;
        Extensions.CountTo(initialCameraZoom, this.cameraZoomOnEndGame, 0.5f, val => {
            camera.orthographicSize = val;
        }, null, EasingFunctions.SineEaseInOut);
        var cameraBoundaries = GameManager.Instance.levelManager.cameraBoundariesSetter;
        Extensions.CountTo(0f, 10f, 0.5f, (val) => {
            cameraBoundaries.bounds.TopBoundary = cameraBoundaries.topBoundary + val;
            cameraBoundaries.bounds.BottomBoundary = cameraBoundaries.botBoundary - val;
        }, null, EasingFunctions.Linear);
    }
}
