using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts
{
    public class CameraBehaviour : MonoBehaviour
    {
        public delegate void SelectedItemChangeAction(CityItemBehaviour selected);

        public event SelectedItemChangeAction SelectedItemChangeEvent;

        // to activate the camera move
        public bool Interactable;

        #region Public Variables

        [Header("MOUSE Screen Sections")]
        // Section controls //
        [Tooltip("Section Horizontale pour la souris ( entre 0 et 1 ) ")]
        public float MouseHorizontalRight; // ( border of the screen where the click will move the camera )

        public float
            MouseHorizontalLeft; // ( border of the screen where the click will move the camera ) ( right must be greater than left !)

        [Tooltip("Section Verticale pour la souris ( entre 0 et 1 ) ")]
        public float MouseVerticalDown; // ( border of the screen where the click will move the camera )  

        public float
            MouseVerticalUp; // ( border of the screen where the click will move the camera ) ( down must be greater than up !)

        [Header("TOUCH Screen Sections")]
        [Tooltip("Section Horizontale pour le touch ( entre 0 et 1 ) ")]
        public float TouchHorizontalRight; // ( border of the screen where the click will move the camera ) 

        public float
            TouchHorizontalLeft; // ( border of the screen where the click will move the camera ) ( right must be greater than left !)

        [Tooltip("Section Verticale pour le touch ( entre 0 et 1 ) ")]
        public float TouchVerticalDown; // ( border of the screen where the click will move the camera ) 

        public float
            TouchVerticalUp; // ( border of the screen where the click will move the camera ) ( down must be greater than up !)

        [Header("Camera movement options")]
        // Camera Movement //
        // Camera controls properties //
        [Tooltip("Vitesse de défilement de la camera ")]
        public float Speed;

        [Tooltip("Vitesse de reset de la camera ")]
        public float ResetSpeed;

        [Tooltip("Durée de reset de la camera ")]
        public float ResetPosTime;

        [Tooltip("Detection des bords pour bouger la camera ")]
        public bool EdgeControl;

        [Tooltip("Detection des bords pour ajuster la vitesse ")]
        public bool EdgeDstActivated;

        [Tooltip("Inversion des controles au clic ")]
        public bool InvertControl;


        /// <summary>
        /// These are local positions on x and z. Left must be below Right and Down below Up for the
        /// clamps to hold.
        /// </summary>
        [Header("Boundaries")]
        // camera boundaries //
        // c'est leur position par rapport à 0
        public float RightBound;

        public float LeftBound;
        public float UpBound;
        public float DownBound;


        #endregion

        #region Private Variables

        CityItemBehaviour _selectedCityItem;

        public CityItemBehaviour SelectedCityItem
        {
            get { return _selectedCityItem; }
            // Assigning the current item again is ignored and raises no event. Otherwise the old
            // item is unflagged before the new one is flagged, and the event also fires with null
            // when the selection is cleared.
            set
            {
                if (_selectedCityItem == value)
                {
                    return;
                }

                if (_selectedCityItem != null)
                {
                    _selectedCityItem.Selected = false;
                }

                _selectedCityItem = value;
                if (_selectedCityItem != null)
                {
                    _selectedCityItem.Selected = true;
                }

                SelectedItemChangeEvent?.Invoke(_selectedCityItem);
            }
        }

        /// <summary>
        /// Looks up Camera.main and its component on every access.
        /// </summary>
        public static CameraBehaviour Main => Camera.main.GetComponent<CameraBehaviour>();

        int _screenWidth;
        int _screenHeight;

        // pour récuperer la position de la caméra dès le début
        Vector3 _initPos;
        Vector3? _reachPosition;

        // the point where mouse was clicked // eviter les decalages 
        Vector3 _clicPosToWorld;

        // determine le déplacement de la camera
        Vector3 _camMove;

        // origin user pointer // 
        Vector3 _dragOrigin;
        Vector3 _dampVelocity = Vector3.zero;
        Vector2 _dragTouchOrigin;
        Vector2 _dragTouchOriginForEnded;
        Vector2 _endTouchDelta;

        bool _movingCam;
        bool _momentum;
        float _resetPosLerpCurr;
        float _momentumCurr;
        float _edgeDst;
        float _momentumDurationSpeed;
        float _momentumSpeedFactor;
        float _smoothDampingTime;
        private bool _interactableLastFrame;
        #endregion

        private void Awake()
        {
            _screenWidth = Screen.width;
            _screenHeight = Screen.height;
            _initPos = transform.position;
            _smoothDampingTime = .3f;
            _dampVelocity = Vector3.zero;

            Debug.Log("Device type : " + SystemInfo.deviceType);

            // On handheld devices the Inspector value of InvertControl is flipped, so true in the
            // Inspector gives the opposite feel on mobile.
            if (SystemInfo.deviceType ==
                DeviceType.Handheld) // Les contrôles sont inversés sur mobile et sur l'editor si on laisse le SetInvert a True
            {
                InvertControl = !InvertControl;
            }
        }

        /// <summary>
        /// Better use of raycast on UI elements
        /// </summary>
        /// <returns></returns>
        static bool IsPointerOverUiObject()
        {
            // the ray cast appears to require only eventData.position..
            PointerEventData eventDataCurrentPosition =
                new PointerEventData(EventSystem.current) {position = new Vector2(Input.mousePosition.x, Input.mousePosition.y)};
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
            return results.Count > 0;
        }

        // Check if CAM is touching a trigger that has Clouds
        void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Cloud"))
            {
                var cloudsBehavior = other.GetComponent<CloudsBehavior>();
                cloudsBehavior.ChangeOpacity(true);
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Cloud"))
            {
                var cloudsBehavior = other.GetComponent<CloudsBehavior>();
                cloudsBehavior.ChangeOpacity(false);
            }
        }

        void Update()
        {
            // apply delicate repositioning in the update loop
            // permet de ne pas écraser le vector3.lerp if reach position (see below)
            // reachingTarget apply une interpolation lerp sur la position dans la boucle d'update
            // utilise _.. a la place du prop pour économiser la vérification de null
            if (_reachPosition != null)
            {
                ReachingTarget(_reachPosition.Value);
            }
            else if (SystemInfo.deviceType != DeviceType.Handheld) // Version ordinateur
            {
                if (Interactable)
                {
                    if (!SelectedCityItem)
                    {
                        // edge control or drag control 
                        if (EdgeControl)
                        {
                            MouseEdgeControl();
                        }
                        else
                        {
                            MouseDragControl(); // catch a clic the set _dragOrigin 
                        }

                        ArrowControl();

                        // collider control
                        MouseRaycast();
                    }
                    else if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
                    {
                        Unselect();
                    }

                    // Releasing the button anywhere outside UI clears the drag origin and
                    // unselects.
                    if (Input.GetMouseButtonUp(0))
                    {
                        _dragOrigin = Vector3.zero;
                        if (!EventSystem.current.IsPointerOverGameObject()) // if not over UI
                            Unselect(); // will unselect
                    }
                }
            }
            else
            {
                if (Input.touchCount > 0)
                {
                    if (SelectedCityItem)
                    {
                        if (Input.GetTouch(0).phase == TouchPhase.Began)
                        {
                            if (!IsPointerOverUiObject())
                            {
                                Unselect();
                            }

                            _movingCam = false;
                        }
                    }

                    if (!SelectedCityItem)
                    {
                        // Touch input needs Interactable on this frame and the previous one, so
                        // the frame a UI is dismissed cannot also pan or select. The
                        // previous-frame flag is updated only at the end of Update.
                        if (Interactable && _interactableLastFrame) // Pour eviter le raycast impair lors du démontage d'une UI
                        {
                            TouchDragControl();

                            if (!_movingCam)
                            {
                                TouchRaycast();
                            }
                        }

                        if (Input.GetTouch(0).phase == TouchPhase.Ended)
                        {
                            _movingCam = false;
                        }
                    }


                    // Touch Controller
                }
                else
                {
                    _movingCam = false;
                }

                // Ajoute l'effet de fling Momentum si activé
                if (_momentum)
                {
                    // Runs whether or not a finger is down, so the fling continues after release.
                    // A new touch Began cancels it in TouchDragControl.
                    ApplyMomentum();
                    if (_momentumCurr <= 1) // le _momentumDurationSpeed règle la durée de l'effet de fling
                        _momentumCurr += Time.deltaTime * _momentumDurationSpeed;
                    else
                    {
                        _momentum = false;
                        _momentumCurr = 0;
                    }
                }
            }


            // Follows a moving item only while IsMoving is set. _dampVelocity carries over between
            // frames and needs a 0.3 s smoothing time.
            if (SelectedCityItem != null && SelectedCityItem.IsMoving)
                transform.position = Vector3.SmoothDamp(transform.position, SelectedCityItem.transform.position + SelectedCityItem.CameraZoomInOffset, ref _dampVelocity, _smoothDampingTime);


            // Runs after every movement path, including follow and momentum, so the local x and z
            // always end inside the bounds. Y is never clamped.
            CheckClamp(); // Check the boundaries every frame
            if (_interactableLastFrame != Interactable)
            {
                _interactableLastFrame = Interactable;
            }
        }


        /// <summary>
        /// Moves at a constant rate for the whole fling. With a 250 px delta, the medium factor of
        /// 200, Speed 10 and dt 0.016, that is 0.2 units per frame.
        /// </summary>
        void ApplyMomentum()
        {
            Vector3 tempMove = InvertControl
                ? new Vector3(-_endTouchDelta.x * Time.deltaTime * Speed / _momentumSpeedFactor, 0f, -_endTouchDelta.y * Time.deltaTime * Speed / _momentumSpeedFactor)
                : new Vector3(_endTouchDelta.x * Time.deltaTime * Speed / _momentumSpeedFactor, 0f, _endTouchDelta.y * Time.deltaTime * Speed / _momentumSpeedFactor);
            transform.Translate(tempMove, Space.World);
        }

        void ArrowControl()
        {
            // Arrow keys scroll at twice Speed in world units per second, clamped on each axis.
            int fastFactor = 2;
            if (Input.GetAxisRaw("Horizontal") > 0)
            {
                transform.localPosition = new Vector3(Mathf.Clamp(transform.localPosition.x + Time.deltaTime * Speed * fastFactor, LeftBound, RightBound),
                    transform.localPosition.y, transform.localPosition.z);
            }

            if (Input.GetAxisRaw("Horizontal") < 0)
            {
                transform.localPosition = new Vector3(Mathf.Clamp(transform.localPosition.x - Time.deltaTime * Speed * fastFactor, LeftBound, RightBound),
                    transform.localPosition.y, transform.localPosition.z);
            }

            if (Input.GetAxisRaw("Vertical") > 0)
            {
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y,
                    Mathf.Clamp(transform.localPosition.z + Time.deltaTime * Speed * fastFactor, DownBound, UpBound));
            }

            if (Input.GetAxisRaw("Vertical") < 0)
            {
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y,
                    Mathf.Clamp(transform.localPosition.z - Time.deltaTime * Speed * fastFactor, DownBound, UpBound));
            }
        }


        void CheckClamp()
        {
            float xCurr = transform.localPosition.x;
            float yCurr = transform.localPosition.y;
            float zCurr = transform.localPosition.z;

            if (xCurr < LeftBound) // prendre la nouvelle position
            {
                xCurr = LeftBound; // si la position depasse le bound west
            }

            if (xCurr > RightBound) // prendre la nouvelle position
            {
                xCurr = RightBound; // si la position depasse le bound est
            }

            if (zCurr < DownBound) // prendre la nouvelle position
            {
                zCurr = DownBound; // si la position depasse le bound north
            }

            if (zCurr > UpBound) // prendre la nouvelle position
            {
                zCurr = UpBound; // si la position depasse le bound south
            }


            transform.localPosition = new Vector3(xCurr, yCurr, zCurr); // déplacement
        }


        /// <summary>
        /// Returns a divisor from 1 to 8 that callers apply to Speed, so the camera scrolls faster
        /// the closer the cursor is to the edge. With a 1920 px width, a cursor at 1900 gives 20/10
        /// = 2 and half speed. At 1915 it clamps to 1 and full speed. At 1800 it clamps to 8.
        /// </summary>
        float EdgeDistance(int edge, float mousePos)
        {
            // edge = 0 si left || down(bottom) , edge = _screenWidth || _screenHeight si right || top       
            int edgeDstMin = 1;
            int edgeDstMax = 8;
            int edgeDistFactor = 10;

            if (edge != 0)
            {
                _edgeDst = Mathf.Clamp((edge - mousePos) / edgeDistFactor, edgeDstMin, edgeDstMax);
            }
            else
            {
                // A cursor outside the window can report a negative position, which is pinned to 0
                // so the distance stays at 0 or more.
                if (mousePos <= edge)
                {
                    mousePos = edge;
                }

                // (0 - 60 ) / 10
                _edgeDst = Mathf.Clamp(Mathf.Abs((edge - mousePos) / edgeDistFactor), edgeDstMin, edgeDstMax);
            }

            return _edgeDst;
        }


        // permet de cliquer et déplacer la caméra ( world de N pixels aux clic par frame )
        void MouseDragControl()
        {
            if (Input.GetMouseButtonDown(2)) // mouse 3rd button (middle mouse)
            {
                ResetPosition();
            }

            if (Input.GetMouseButtonDown(0)) // left mouse click
            {
                _dragOrigin = Input.mousePosition;
                return;
            }

            if (!Input.GetMouseButton(0))
            {
                return; // PAS de clic maintenu ( donc le script ne dois pas s'executer one more frame )
            }

            // Works like a joystick: each frame the camera moves by the cursor offset from the
            // press point, as a viewport fraction. It is not scaled by deltaTime. An offset of 0.1
            // with Speed 20 moves 0.1 units per frame.
            int dampeningCoef = 20; // damp the dragging of the camera on the map...
            _clicPosToWorld = Camera.main.ScreenToViewportPoint(Input.mousePosition - _dragOrigin);
            // A zero origin means no press is recorded. _camMove then keeps its previous value.
            if (_dragOrigin != Vector3.zero)
            {
                _camMove = InvertControl
                    ? new Vector3(_clicPosToWorld.x * -Speed / dampeningCoef, 0, _clicPosToWorld.y * -Speed / dampeningCoef)
                    : new Vector3(_clicPosToWorld.x * Speed / dampeningCoef, 0, _clicPosToWorld.y * Speed / dampeningCoef); // deplacement de la caméra
            }

            transform.Translate(_camMove, Space.World); // déplacement de la caméra

            CheckClamp(); // limite de la map
        }

        void MouseEdgeControl()
        {
            int fastFactor = 2;
            // border RIGHT ( avec adjust distance )
            if (Input.mousePosition.x > (_screenWidth * MouseHorizontalRight))
            {
                transform.localPosition = EdgeDstActivated
                    ? new Vector3(
                        Mathf.Clamp(
                            transform.localPosition.x +
                            Time.deltaTime * Speed / EdgeDistance(_screenWidth, Input.mousePosition.x) * fastFactor, LeftBound,
                            RightBound), transform.localPosition.y, transform.localPosition.z)
                    : new Vector3(
                        Mathf.Clamp(transform.localPosition.x + Time.deltaTime * Speed * fastFactor, LeftBound, RightBound),
                        transform.localPosition.y, transform.localPosition.z);

                Unselect();
            }

            // border LEFT ( avec adjust distance )
            if (Input.mousePosition.x < (_screenWidth * MouseHorizontalLeft))
            {
                transform.localPosition = EdgeDstActivated
                    ? new Vector3(
                        Mathf.Clamp(
                            transform.localPosition.x - Time.deltaTime * Speed / EdgeDistance(0, Input.mousePosition.x) * fastFactor,
                            LeftBound, RightBound), transform.localPosition.y, transform.localPosition.z)
                    : new Vector3(
                        Mathf.Clamp(transform.localPosition.x - Time.deltaTime * Speed * fastFactor, LeftBound, RightBound),
                        transform.localPosition.y, transform.localPosition.z);

                Unselect();
            }

            // border UP ( avec adjust distance ) bottom = 0
            if (Input.mousePosition.y > (_screenHeight * MouseVerticalDown))
            {
                transform.localPosition = EdgeDstActivated
                    ? new Vector3(transform.localPosition.x, transform.localPosition.y,
                        Mathf.Clamp(
                            transform.localPosition.z + Time.deltaTime * Speed / EdgeDistance(_screenHeight, Input.mousePosition.y) * fastFactor,
                            DownBound, UpBound))
                    : new Vector3(transform.localPosition.x, transform.localPosition.y,
                        Mathf.Clamp(transform.localPosition.z + Time.deltaTime * Speed * fastFactor, DownBound, UpBound));

                Unselect();
            }

            // border DOWN ( top = max screen height)
            if (Input.mousePosition.y < (_screenHeight * MouseVerticalUp))
            {
                transform.localPosition = EdgeDstActivated
                    ? new Vector3(transform.localPosition.x, transform.localPosition.y,
                        Mathf.Clamp(
                            transform.localPosition.z - Time.deltaTime * Speed / EdgeDistance(0, Input.mousePosition.y) * fastFactor, DownBound,
                            UpBound))
                    : new Vector3(transform.localPosition.x, transform.localPosition.y,
                        Mathf.Clamp(transform.localPosition.z - Time.deltaTime * Speed * fastFactor, DownBound, UpBound));

                Unselect();
            }

            if (Input.GetMouseButtonDown(2)) // mouse 3rd button (middle mouse)
            {
                ResetPosition();
            }
        }


        #region Collider Controls

        void MouseRaycast()
        {
            if (IsPointerOverUiObject())
                return;

            if ((Input.GetMouseButtonDown(0)) && !SelectedCityItem) // Raycast pour changer OverCityItem
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition); // un rayon touche le collider
                if (Physics.Raycast(ray, out RaycastHit hitDetector))
                {
                    var tempItem = hitDetector.collider.gameObject.GetComponent<CityItemBehaviour>();

                    if (tempItem != null)
                    {
                        SelectCityItem(tempItem);
                    }
                }
            }
        }

        void TouchDragControl()
        {
            // Pixels of touch delta per frame become world units. A 24 px delta with dt 0.016 and
            // Speed 10 moves 0.32 units.
            int touchDampeningCoef = 12;

            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    _dragTouchOrigin = Input.GetTouch(0).position;
                    _dragTouchOriginForEnded = _dragTouchOrigin;
                    _momentum = false;
                }

                if (Input.GetTouch(0).phase == TouchPhase.Stationary)
                {
                    _dragTouchOrigin = Input.GetTouch(0).position;
                }

                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    _movingCam = true;
                    Vector2 touchVelocity = Input.GetTouch(0).deltaPosition;

                    Vector3
                        tempMove = InvertControl
                            ? new Vector3(-touchVelocity.x * Time.deltaTime * Speed / touchDampeningCoef, 0f, -touchVelocity.y * Time.deltaTime * Speed / touchDampeningCoef)
                            : new Vector3(touchVelocity.x * Time.deltaTime * Speed / touchDampeningCoef, 0f, touchVelocity.y * Time.deltaTime * Speed / touchDampeningCoef);

                    transform.Translate(tempMove, Space.World);

                    if (!IsPointerOverUiObject())
                    {
                        Unselect();
                    }
                }

                // Two origins are used here. The fling vector is measured from _dragTouchOrigin,
                // which moves to the finger on every Stationary phase, so pausing before lifting
                // shortens the fling. Tap versus fling is judged against the Began position.
                if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    // appliquer momentum
                    _endTouchDelta = Input.GetTouch(0).position - _dragTouchOrigin;
                    float endCheck = Vector2.Distance(Input.GetTouch(0).position, _dragTouchOriginForEnded);


                    // A total travel under 50 px is a tap. Longer swipes get a smaller divisor and
                    // a lower duration rate, so they fling faster and longer. From 50 to 199 px
                    // the fling lasts about 1/3 = 0.33 s, and from 300 px up it lasts 1/1.5 = 0.67
                    // s.
                    if (endCheck < 50f) // si le doigt bouge pas c'est un tap
                    {
                        TouchRaycast();
                    }
                    else if (endCheck < 200f) // fling lent
                    {
                        _momentumDurationSpeed = 3f;
                        _momentumSpeedFactor = 250f;
                        _momentum = true;
                    }
                    else if (endCheck < 300f) // fling moyen
                    {
                        _momentumDurationSpeed = 2f;
                        _momentumSpeedFactor = 200f;
                        _momentum = true;
                    }
                    else // fling rapide
                    {
                        _momentumDurationSpeed = 1.5f;
                        _momentumSpeedFactor = 150f;
                        _momentum = true;
                    }
                }
            }

            CheckClamp(); // limite de la map
        }

        /// <summary>
        /// Only an Ended touch selects. This can be reached twice in one frame, and the second call
        /// does nothing once an item is selected.
        /// </summary>
        void TouchRaycast()
        {
            if (IsPointerOverUiObject())
                return;

            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                if (!SelectedCityItem) // si on a pas une CityItem selected
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.GetTouch(0).position); // un rayon touche le collider
                    if (Physics.Raycast(ray, out RaycastHit hitDetector))
                    {
                        var tempItem = hitDetector.collider.gameObject.GetComponent<CityItemBehaviour>();

                        if (tempItem != null)
                        {
                            SelectCityItem(tempItem);
                        }
                    }
                }
            }
        }


        #endregion


        /// <summary>
        /// Drag state is cleared so that a leftover _camMove is not replayed after the item is
        /// later unselected.
        /// </summary>
        void SelectCityItem(CityItemBehaviour item)
        {
            _reachPosition = item.transform.position + item.CameraZoomInOffset;
            _dragOrigin = Vector3.zero;
            _clicPosToWorld = Vector3.zero;
            _camMove = Vector3.zero;
            SelectedCityItem = item;
        }

        /// <summary>
        /// Eases toward pos with a factor that grows by ResetSpeed per second from 0, so the first
        /// frame does not move, and Lerp caps the factor at 1. The target is reached exactly only
        /// if ResetPosTime is at least 1. With ResetSpeed 2 and ResetPosTime 1 it arrives after 0.5
        /// s and then stops.
        /// </summary>
        void ReachingTarget(Vector3 pos)
        {
            transform.position = Vector3.Lerp(transform.position, pos, _resetPosLerpCurr);
            _resetPosLerpCurr += Time.deltaTime * ResetSpeed;

            if (_resetPosLerpCurr >= ResetPosTime)
            {
                // stop the ResetTarget Loop ( freepos _reachPosition )
                _reachPosition = null;
                _resetPosLerpCurr = 0;
            }
        }

        /// <summary>
        /// Repositionne la caméra de manière smooth
        /// </summary>
        public void ResetPosition()
        {
            _reachPosition = _initPos;
        }

        /// <summary>
        /// Désélectionne le cityItem en recul avec la caméra
        /// </summary>
        public void Unselect()
        {
            if (!SelectedCityItem)
                return;

            // recule la caméra sur l'axe Z  sans bouger par rapport à l'axe Y actuel
            _reachPosition = new Vector3(SelectedCityItem.transform.position.x, _initPos.y, SelectedCityItem.transform.position.z - 20);
            SelectedCityItem = null;
        }
    }
}
