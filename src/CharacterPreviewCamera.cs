/*
 * Renders a character into a RenderTexture shown on a UI RawImage, toggled by the E key, with
 * mouse orbit, pan and zoom while it is open. Start seeds the orbit state and calls Initialize,
 * which builds the texture, binds it to the preview camera and RawImage, then hides both until
 * OpenMenu. Update reads the key and, while the menu is open, turns mouse input over the RawImage
 * into target values; LateUpdate smooths the current values toward those targets and places the
 * camera. OpenMenu and CloseMenu swap the main camera for the preview camera, block or unblock
 * player input and fade the menu CanvasGroup, with deactivation deferred until the fade-out ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace CuteRPGPack
{
    public class CharacterPreviewCamera : MonoBehaviour
    {
        [Header("Render")]
        public Camera previewCamera;
        public RawImage rawImage;
        public Image maskImage;
        /// <summary>
        /// Width and height in pixels of the square RenderTexture; read only inside Initialize, so
        /// later changes have no effect on a texture already built.
        /// </summary>
        public int textureSize = 512;

        [Header("Menu")]
        public CanvasGroup menuCanvasGroup;
        public float fadeDuration = 0.25f;

        [Header("Follow")]
        public Transform followTarget;

        [Tooltip("Camera direction offset. X/Z: direction, Y: height above target.")]
        public Vector3 orbitOffset = new Vector3(0, 1.5f, -2);
        [Tooltip("Vertical offset of the look-at point.")]
        public float lookAtHeightOffset = 1f;
        [Header("Initial Pose")]
        [Tooltip("Starting horizontal angle in degrees.")]
        public float initialYaw = 0f;
        [Tooltip("Starting horizontal distance from target.")]
        public float initialZoom = 2f;
        [Tooltip("Starting camera height above target.")]
        public float initialHeight = 1.5f;

        [Header("Sensitivity")]
        public float orbitSensitivity = 0.4f;
        public float panSensitivity = 0.005f;
        /// <summary>
        /// X is the lowest and Y the highest look-at height that panning can target.
        /// </summary>
        public Vector2 panYLimits = new Vector2(-1f, 3f);
        /// <summary>
        /// Multiplied by deltaTime to form the Lerp factor; at 8 and 60 fps the pan closes about
        /// 13% of the remaining gap each frame.
        /// </summary>
        public float panSmoothing = 8f;
        public float zoomSensitivity = 0.5f;
        /// <summary>
        /// X is the nearest and Y the farthest zoom distance a scroll can target.
        /// </summary>
        public Vector2 zoomLimits = new Vector2(1f, 8f);
        [Tooltip("How quickly the camera reaches the target zoom level.")]
        public float zoomSmoothing = 8f;

        [Header("Input")]
        public PlayerInputHandler playerInputHandler;

        [Header("Main Camera")]
        [Tooltip("Main camera disabled while menu is open.")]
        public Camera mainCamera;

        /// <summary>
        /// Owned by this component: created in Initialize, released and destroyed in OnDestroy.
        /// </summary>
        RenderTexture _rt;
        /// <summary>
        /// Becomes true only once Initialize has both previewCamera and rawImage; it gates Update
        /// and LateUpdate, and OpenMenu retries Initialize while it is false.
        /// </summary>
        bool _initialized;
        /// <summary>
        /// Canvas above rawImage, cached so IsPointerOverRawImage can choose the camera for hit
        /// testing.
        /// </summary>
        Canvas _canvas;
        bool _isMenuOpen;
        /// <summary>
        /// The running fade, kept so a new fade can stop it; null when no fade is running.
        /// </summary>
        Coroutine _fadeCoroutine;

        // Orbit state
        float _yaw;
        /// <summary>
        /// Current smoothed look-at height, and the value that pan input drives it toward.
        /// </summary>
        float _panY;
        float _panTarget;
        /// <summary>
        /// Same current/target pair for the camera's horizontal distance from the target.
        /// </summary>
        float _zoomDist;
        float _zoomTarget;
        /// <summary>
        /// Set when the button is pressed over the RawImage and kept until release, even if the
        /// pointer leaves the image.
        /// </summary>
        bool _isLeftDrag;
        bool _isMiddleDrag;

        void Start()
        {
            _yaw = initialYaw;
            _panY = lookAtHeightOffset;
            _panTarget = lookAtHeightOffset;
            _zoomDist = initialZoom;
            _zoomTarget = initialZoom;

            Initialize();

            // The menu starts fully transparent and non-interactive so it neither shows nor
            // catches clicks until OpenMenu fades it in.
            if (menuCanvasGroup != null)
            {
                menuCanvasGroup.alpha = 0f;
                menuCanvasGroup.interactable = false;
                menuCanvasGroup.blocksRaycasts = false;
            }
        }

        void Initialize()
        {
            // Without either reference nothing is built and _initialized stays false, so each
            // OpenMenu calls Initialize again.
            if (previewCamera == null || rawImage == null)
            {
                Debug.LogWarning("[CharacterPreviewCamera] previewCamera or rawImage is not assigned.", this);
                return;
            }

            // Null if rawImage has no parent Canvas, which makes hit testing treat it like an
            // overlay canvas.
            _canvas = rawImage.GetComponentInParent<Canvas>();

            // Ensure camera GO is active before assigning targetTexture.
            // Unity internally resets targetTexture when toggling SetActive.
            if (!previewCamera.gameObject.activeSelf)
            {
                previewCamera.gameObject.SetActive(true);
            }

            // Create RenderTexture from scratch instead of cloning currentRenderTexture,
            // which may inherit msaaSamples=4 from the game view and trigger a version mismatch error.
            RenderTextureDescriptor desc = new RenderTextureDescriptor(
                textureSize, textureSize,
                RenderTextureFormat.ARGB32,
                16)
            {
                msaaSamples = 1,
                useMipMap = false,
                dimension = UnityEngine.Rendering.TextureDimension.Tex2D
            };

            // Named after this GameObject with a suffix, so it can be told apart from other render
            // textures.
            _rt = new RenderTexture(desc)
            {
                name = name + "_PreviewRT"
            };
            // Allocates the texture on the GPU now rather than on first use.
            _rt.Create();

            // The same texture is written by the camera and displayed by the RawImage.
            previewCamera.targetTexture = _rt;
            rawImage.texture = _rt;

            if (maskImage != null)
            {
                // Reuses an existing Mask or adds one, so the mask image's graphic clips its UI
                // children.
                Mask mask = maskImage.GetComponent<Mask>();
                if (mask == null)
                {
                    mask = maskImage.gameObject.AddComponent<Mask>();
                }
                if (maskImage.sprite == null)
                {
                    Debug.LogWarning("[CharacterPreviewCamera] No sprite assigned to maskImage. Assign a soft-edge sprite for feathered borders.", this);
                }
                // The mask graphic acts only as a stencil and is not drawn itself.
                mask.showMaskGraphic = false;
            }

            // Camera and images are hidden right after setup and stay hidden until OpenMenu shows
            // them.
            previewCamera.gameObject.SetActive(false);

            if (rawImage != null) rawImage.enabled = false;
            if (maskImage != null) maskImage.enabled = false;

            _initialized = true;
        }


        void Update()
        {
            // The key is checked before the open test so that E can also open a closed menu.
            HandleToggleKey();

            // Orbit, pan and zoom input is read only while the menu is open and set up.
            if (!_isMenuOpen || !_initialized || rawImage == null)
            {
                return;
            }

            HandleOrbitAndZoom();
        }

        void HandleToggleKey()
        {
            if (Keyboard.current == null)
            {
                return;
            }

            if (Keyboard.current.eKey.wasPressedThisFrame)
            {
                ToggleMenu();
            }
        }

        void HandleOrbitAndZoom()
        {
            // Computed once per frame; it gates starting a drag and scrolling, but not releasing.
            bool pointerOver = IsPointerOverRawImage();
            Mouse mouse = Mouse.current;

            if (mouse == null) return;

            Vector2 delta = mouse.delta.ReadValue();

            // Orbit — left-click drag over RawImage
            if (pointerOver && mouse.leftButton.wasPressedThisFrame) _isLeftDrag = true;
            // Release is checked wherever the pointer is, so a drag that leaves the RawImage still
            // ends.
            if (mouse.leftButton.wasReleasedThisFrame) _isLeftDrag = false;

            if (_isLeftDrag)
            {
                // A 50-pixel horizontal drag at 0.4 sensitivity turns the camera 20 degrees.
                _yaw += delta.x * orbitSensitivity;
            }

            // Pan — middle-click drag over RawImage
            if (pointerOver && mouse.middleButton.wasPressedThisFrame) _isMiddleDrag = true;
            if (mouse.middleButton.wasReleasedThisFrame) _isMiddleDrag = false;

            if (_isMiddleDrag)
            {
                // Subtracting makes an upward drag lower the look-at point; 100 pixels up at 0.005
                // moves the target 0.5 down, clamped to panYLimits.
                _panTarget = Mathf.Clamp(_panTarget - delta.y * panSensitivity, panYLimits.x, panYLimits.y);
            }

            // Zoom — scroll wheel over RawImage
            if (pointerOver)
            {
                float scroll = mouse.scroll.ReadValue().y;
                if (scroll != 0)
                {
                    // Scrolling up gives a positive y and brings the camera closer; a scroll of 1
                    // at 0.5 sensitivity moves the target 0.5 nearer, clamped to zoomLimits.
                    _zoomTarget = Mathf.Clamp(_zoomTarget - scroll * zoomSensitivity, zoomLimits.x, zoomLimits.y);
                }
            }
        }

        void LateUpdate()
        {
            // LateUpdate runs after every Update, so the camera follows the target's final
            // position for the frame.
            if (!_isMenuOpen || !_initialized || followTarget == null || previewCamera == null)
            {
                return;
            }

            UpdateCameraTransform();
        }

        void UpdateCameraTransform()
        {
            // Mathf.Lerp clamps its factor to 1, so on a very long frame the value snaps to its
            // target instead of overshooting.
            _panY = Mathf.Lerp(_panY, _panTarget, Time.deltaTime * panSmoothing);
            _zoomDist = Mathf.Lerp(_zoomDist, _zoomTarget, Time.deltaTime * zoomSmoothing);

            Quaternion orbitRot = Quaternion.Euler(0f, _yaw, 0f);
            // If X and Z are both zero the direction is zero, and the camera sits straight above
            // the target at initialHeight.
            Vector3 dir = new Vector3(orbitOffset.x, 0f, orbitOffset.z).normalized;
            Vector3 rotatedDir = orbitRot * dir;

            Vector3 lookAt = followTarget.position + Vector3.up * _panY;
            // With the target at the origin, offset (0, _, -2), yaw 90, zoom 2 and height 1.5, the
            // direction (0,0,-1) turns to (-1,0,0) and the camera lands at (-2, 1.5, 0).
            Vector3 camPos = followTarget.position + rotatedDir * _zoomDist + Vector3.up * initialHeight;

            previewCamera.transform.position = camPos;
            previewCamera.transform.LookAt(lookAt);
        }

        void ToggleMenu()
        {
            if (_isMenuOpen)
            {
                CloseMenu();
                return;
            }

            OpenMenu();
        }

        void OpenMenu()
        {
            // Retries setup if Start's Initialize found references missing or if Show runs before
            // Start.
            if (!_initialized)
            {
                Initialize();
            }

            _isMenuOpen = true;

            // The main camera is switched off while the preview camera is switched on.
            if (mainCamera != null) mainCamera.gameObject.SetActive(false);
            if (previewCamera != null) previewCamera.gameObject.SetActive(true);
            if (rawImage != null) rawImage.enabled = true;
            if (maskImage != null) maskImage.enabled = true;

            // Gameplay input stays blocked until CloseMenu or OnDestroy unblocks it.
            playerInputHandler?.SetInputBlocked(true);

            if (menuCanvasGroup != null)
            {
                menuCanvasGroup.interactable = true;
                menuCanvasGroup.blocksRaycasts = true;
                // The fade starts from the current alpha, so reopening during a fade-out continues
                // from there.
                StartFade(1f);
            }
        }

        void CloseMenu()
        {
            // Drag flags are cleared so a button still held at closing does not resume orbiting on
            // the next open.
            _isMenuOpen = false;
            _isLeftDrag = false;
            _isMiddleDrag = false;
            playerInputHandler?.SetInputBlocked(false);

            if (menuCanvasGroup != null)
            {
                menuCanvasGroup.interactable = false;
                menuCanvasGroup.blocksRaycasts = false;
                // Camera and images stay visible during the fade-out and are switched off in the
                // callback; reopening before it ends stops the coroutine, so the callback never
                // runs.
                StartFade(0f, DeactivateCamera);
                return;
            }

            // With no CanvasGroup there is nothing to fade, so the swap back happens at once.
            DeactivateCamera();
        }

        void DeactivateCamera()
        {
            if (previewCamera != null) previewCamera.gameObject.SetActive(false);
            if (rawImage != null) rawImage.enabled = false;
            if (maskImage != null) maskImage.enabled = false;
            if (mainCamera != null) mainCamera.gameObject.SetActive(true);
        }

        void StartFade(float targetAlpha, System.Action onComplete = null)
        {
            // Only one fade runs at a time; stopping the old one also drops its onComplete.
            if (_fadeCoroutine != null)
            {
                StopCoroutine(_fadeCoroutine);
            }

            _fadeCoroutine = StartCoroutine(FadeRoutine(targetAlpha, onComplete));
        }

        System.Collections.IEnumerator FadeRoutine(float target, System.Action onComplete)
        {
            float start = menuCanvasGroup.alpha;
            float elapsed = 0f;

            while (elapsed < fadeDuration)
            {
                // Unscaled time keeps the fade moving when timeScale is 0; a 0.25-second fade
                // takes about 15 frames at 60 fps.
                elapsed += Time.unscaledDeltaTime;
                menuCanvasGroup.alpha = Mathf.Lerp(start, target, elapsed / fadeDuration);
                yield return null;
            }

            // Sets the final alpha directly, which is the only change when fadeDuration is zero or
            // less and the loop never runs.
            menuCanvasGroup.alpha = target;
            onComplete?.Invoke();
            // Cleared after the callback so StartFade sees no running fade.
            _fadeCoroutine = null;
        }

        bool IsPointerOverRawImage()
        {
            if (rawImage == null)
            {
                return false;
            }

            // Without a mouse the test uses screen point (0,0).
            Vector2 pos = Mouse.current != null
                ? Mouse.current.position.ReadValue()
                : Vector2.zero;

            // Screen Space Overlay canvases need a null camera for the rectangle test; other modes
            // use the canvas's worldCamera.
            Camera uiCam = (_canvas != null && _canvas.renderMode != RenderMode.ScreenSpaceOverlay)
                ? _canvas.worldCamera
                : null;

            return RectTransformUtility.RectangleContainsScreenPoint(rawImage.rectTransform, pos, uiCam);
        }

        /// <summary>
        /// Opens without checking the current state, so calling it while already open runs OpenMenu
        /// again.
        /// </summary>
        public void Show()
        {
            OpenMenu();
        }

        public void Hide()
        {
            CloseMenu();
        }

        void OnDestroy()
        {
            // Unblocks input in case the component is destroyed while the menu is open.
            playerInputHandler?.SetInputBlocked(false);

            // _rt is null when Initialize never completed, so there is nothing to release.
            if (_rt == null)
                return;

            // Camera and RawImage are unbound before the texture is released, so neither keeps
            // referencing it.
            if (previewCamera != null)
                previewCamera.targetTexture = null;
            if (rawImage != null)
                rawImage.texture = null;

            _rt.Release();
            Destroy(_rt);
        }
    }
}
