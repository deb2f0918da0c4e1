/*
 * Moves a focus point across the ground and turns and zooms the camera to follow it; a Cinemachine
 * virtual camera is driven instead when one is assigned. The focus point moves with keyboard axes,
 * one-finger drags or mouse drags. Each frame Update runs keyboard movement, eases the rotation
 * toward the focus point and applies mouse-wheel zoom. It then handles drag and pinch input,
 * unless the pointer is over UI and no gesture is already under way. Wheel and pinch zoom share
 * _distance, which is resynced from the real camera distance on frames without wheel input.
 * ScreenShake jitters the camera position for a fixed time and then puts it back.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Cinemachine;
using System.Collections;

namespace AlvoVio.Ixletra
{
    public class CameraController : MonoBehaviour
    {
        [Header("")]
        [SerializeField] private float _minDistance = 6f;
        [SerializeField] private float _maxDistance = 15f;
        [SerializeField] private float _moveSpeed = 2f;
        [SerializeField] private float _zoomSpeed = 750f;
        [SerializeField] private float _screenShakeAmount = 0.5f;
        [SerializeField] private float _screenShakeTime = 1f;
        /// <summary>
        /// The Rect's x range limits the focus point's world X, and its y range limits world Z.
        /// </summary>
        [SerializeField] private Rect _bounds = new Rect(0, 0, 500, 500);
        [Header("Orthographic camera settings")]
        [SerializeField] private float _orthographicZoomSpeed = 1f;
        [SerializeField] private float _minOrthoZoom = 5f;
        [SerializeField] private float _maxOrthoZoom = 11f;
        [Header("Mobile control settings")]
        [SerializeField] private float _touchMoveSpeed = 1500f;
        [SerializeField] private float _touchZoomSpeed = 15f;

        [SerializeField] private Camera _camera;
        [SerializeField] private CinemachineVirtualCamera _vCamera;
        [SerializeField] private Transform _focusPoint;
        [SerializeField] private Animator _animator;

        /// <summary>
        /// Camera-to-focus distance shared by wheel and pinch zoom; it is overwritten with the
        /// measured distance on any frame without wheel input.
        /// </summary>
        private float _distance = 5f;
        /// <summary>
        /// _isMoving and _isZooming mark gestures in progress, so a drag or pinch that started off
        /// the UI keeps working when the pointer passes over UI.
        /// </summary>
        private bool _isMoving;
        private bool _isZooming;
        private Vector2 _previousPointerPos = Vector2.zero;
        private Vector2 _currentPointerPos = Vector2.zero;
        EventSystem _currEventSystem;
        private void Start()
        {
            if (!_animator)
            {
                _animator = GetComponent<Animator>();
            }

            // Update reads this every frame, so an EventSystem must exist when Start runs.
            _currEventSystem = EventSystem.current;
        }

        private void Update()
        {
            KeyboardMove();

            // LookAt gives the target; the camera turns from last frame's rotation toward it by at
            // most 10 degrees a second, the shorter way round.
            Quaternion camOfsetRot = _camera.transform.rotation;

            // The starting rotation is always read from _camera, even when the virtual camera is
            // the one being turned.
            if (_vCamera != null)
            {
                _vCamera.transform.LookAt(_focusPoint);
                _vCamera.transform.rotation = Quaternion.RotateTowards(camOfsetRot, _vCamera.transform.rotation, 10f * Time.deltaTime);
            }
            else
            {
                _camera.transform.LookAt(_focusPoint);
                _camera.transform.rotation = Quaternion.RotateTowards(camOfsetRot, _camera.transform.rotation, 10f * Time.deltaTime);
            }

            // Wheel zoom runs before the UI check, so scrolling still zooms while the pointer is
            // over UI.
            Zoom();

            // Drag and pinch are skipped only when the pointer is over UI and neither gesture is
            // already active.
            if (_currEventSystem.IsPointerOverGameObject() && (!_isMoving && !_isZooming))
            {
                // Do not move camera if mouse is over game object/UI
                return;
            }
            else
            {
                TouchMove();
                TouchZoom();
            }
        }

        private void KeyboardMove()
        {
            float horizontal = Input.GetAxis("Horizontal");
            float vertical = Input.GetAxis("Vertical");

            // Moves in world space on the XZ plane only; a full axis at _moveSpeed 2 moves the
            // focus 2 units per second.
            _focusPoint.transform.Translate(new Vector3(horizontal * _moveSpeed * Time.deltaTime, 0, vertical * _moveSpeed * Time.deltaTime), Space.World);

            Vector3 pos = _focusPoint.position;

            // Clamps the focus point back inside _bounds after the move; the same clamp follows
            // touch movement.
            if (_focusPoint.position.x > _bounds.xMax)
            {
                pos.x = _bounds.xMax;
            }
            else if (_focusPoint.position.x < _bounds.xMin)
            {
                pos.x = _bounds.xMin;
            }

            if (_focusPoint.position.z > _bounds.yMax)
            {
                pos.z = _bounds.yMax;
            }
            else if (_focusPoint.position.z < _bounds.yMin)
            {
                pos.z = _bounds.yMin;
            }

            _focusPoint.transform.position = pos;
        }

        private void Zoom()
        {
            float mouseWheel = Input.GetAxis("Mouse ScrollWheel");

            // Frames with no scroll fall through to the resync branch below.
            if (!Mathf.Approximately(mouseWheel, 0))
            {
                if (_camera.orthographic)
                {
                    float size;

                    if (_vCamera != null)
                    {
                        // Scrolling up shrinks the size, which zooms in: size 8, wheel 0.1 and
                        // speed 1 give 7.9, which is then clamped into the 5 to 11 range.
                        size = _vCamera.m_Lens.OrthographicSize - (mouseWheel * _orthographicZoomSpeed);
                    }
                    else
                    {
                        size = _camera.orthographicSize - (mouseWheel * _orthographicZoomSpeed);
                    }
                    if (size > _maxOrthoZoom)
                    {
                        size = _maxOrthoZoom;
                    }
                    else if (size < _minOrthoZoom)
                    {
                        size = _minOrthoZoom;
                    }
                    // Writes the size to both cameras so they stay in agreement.
                    _camera.orthographicSize = size;
                    if (_vCamera != null)
                    {
                        _vCamera.m_Lens.OrthographicSize = size;
                    }
                }
                else
                {
                    // For example, wheel 0.1 at speed 750 over a 0.016 s frame moves the camera
                    // 1.2 units closer before clamping.
                    _distance -= mouseWheel * _zoomSpeed * Time.deltaTime;

                    if (_distance < _minDistance)
                    {
                        _distance = _minDistance;
                    }
                    else if (_distance > _maxDistance)
                    {
                        _distance = _maxDistance;
                    }

                    // Places the camera straight back along its own forward axis from the focus
                    // point, keeping its rotation unchanged.
                    Vector3 toTarget = _focusPoint.position - _camera.transform.forward * _distance;
                    _camera.transform.position = toTarget;
                    if (_vCamera != null)
                    {
                        _vCamera.transform.position = toTarget;
                    }
                }
            }
            else
            {
                // This line is to make sure the distance is not out of sync if the camera is moved by the player
                // This stops the camera jolting when the player scrolls
                _distance = Vector3.Distance(_focusPoint.position, _camera.transform.position);
            }
        }

        private void TouchZoom()
        {
            // Only exactly two touches count as a pinch.
            if (Input.touchCount == 2)
            {
                _isZooming = true;

                Vector2 pos1 = Input.GetTouch(0).position;
                Vector2 pos2 = Input.GetTouch(1).position;
                // Last frame's finger positions are rebuilt from each touch's deltaPosition.
                Vector2 previousPos1 = Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition;
                Vector2 previousPos2 = Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition;
                // Ratio of the finger gap now to the gap last frame, minus 1: fingers moving from
                // 200 px apart to 220 px give 0.1.
                float zoom = Vector3.Distance(pos1, pos2) / Vector3.Distance(previousPos1, previousPos2) - 1;
                Debug.Log($"Zoom{zoom}");

                if (!Mathf.Approximately(zoom, 0))
                {
                    // A positive value (fingers spreading) reduces _distance, moving the camera
                    // closer.
                    _distance -= zoom * _touchZoomSpeed * Time.deltaTime;

                    if (_distance < _minDistance)
                    {
                        _distance = _minDistance;
                    }
                    else if (_distance > _maxDistance)
                    {
                        _distance = _maxDistance;
                    }

                    Vector3 toTarget = _focusPoint.position - _camera.transform.forward * _distance;
                    _camera.transform.position = toTarget;
                    if (_vCamera != null)
                    {
                        _vCamera.transform.position = toTarget;
                    }
                }
            }
            else
            {
                // Any touch count other than two ends the pinch, which lets the UI check block
                // again.
                _isZooming = false;
            }
        }


        private void TouchMove()
        {
            Vector2 dist = Vector2.zero;

            // A single touch takes priority over the mouse; with two touches, a held mouse button
            // still feeds the drag.
            if (Input.touchCount == 1)
            {
                _currentPointerPos = Input.GetTouch(0).position;
            }
            else if (Input.GetMouseButton(0))
            {
                _currentPointerPos = Input.mousePosition;
            }
            else
            {
                // With no pointer held, the drag ends and nothing moves.
                _isMoving = false;
                return;
            }

            // On the first frame of a drag, previous and current positions are equal, so this
            // frame's delta is zero.
            if (!_isMoving)
            {
                _previousPointerPos = _currentPointerPos;
                // A mouse button that is held but was not pressed this frame never starts a drag,
                // so the position resets every frame and the view does not move.
                if (Input.touchCount >= 1 || Input.GetMouseButtonDown(0))
                {
                    _isMoving = true;
                }
            }

            // Previous minus current moves the focus opposite to the drag, so the ground appears
            // to follow the pointer.
            dist = _previousPointerPos - _currentPointerPos;

            // Screen-fraction scaling: 100 px on a 1000 px wide screen over 0.016 s at speed 1500
            // moves 0.1 × 0.016 × 1500 = 2.4 units.
            dist.x /= Screen.width;
            dist.y /= Screen.height;
            dist *= Time.deltaTime;
            dist *= _touchMoveSpeed;

            _focusPoint.transform.Translate(new Vector3(dist.x, 0, dist.y), Space.World);

            Vector3 pos = _focusPoint.position;

            if (_focusPoint.position.x > _bounds.xMax)
            {
                pos.x = _bounds.xMax;
            }
            else if (_focusPoint.position.x < _bounds.xMin)
            {
                pos.x = _bounds.xMin;
            }

            if (_focusPoint.position.z > _bounds.yMax)
            {
                pos.z = _bounds.yMax;
            }
            else if (_focusPoint.position.z < _bounds.yMin)
            {
                pos.z = _bounds.yMin;
            }

            _focusPoint.transform.position = pos;

            // Stored so the next frame measures only that frame's movement.
            _previousPointerPos = _currentPointerPos;
        }

        public void ScreenShake()
        {
            StartCoroutine(DoScreenShake());
        }

        private IEnumerator DoScreenShake()
        {
            // The resting position is captured once, so each frame's offset is applied from it and
            // the offsets never build up.
            Vector3 originalPos = _vCamera != null ? _vCamera.transform.position : _camera.transform.position;
            float time = _screenShakeTime;
            while (time > 0)
            {
                if (_vCamera != null)
                {
                    // Each frame picks a fresh random offset within a sphere of radius
                    // _screenShakeAmount.
                    _vCamera.transform.position = originalPos + Random.insideUnitSphere * _screenShakeAmount;
                }
                else
                {
                    _camera.transform.position = originalPos + Random.insideUnitSphere * _screenShakeAmount;
                }
                time -= Time.deltaTime;
                yield return null;
            }

            if (_vCamera != null)
            {
                // Puts the camera back exactly where the shake began.
                _vCamera.transform.position = originalPos;
            }
            else
            {
                _camera.transform.position = originalPos;
            }
            yield return null;
        }
    }
}
