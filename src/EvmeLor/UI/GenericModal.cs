using RSG;
using EvmeLor.UI.Animation;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeLor.UI
{
    /// <summary>
    /// A heading and body notice on the shared wait overlay of the given camera. The flag makes that
    /// overlay transparent, as for BackgroundSpinnerScreen; a transparent overlay takes the
    /// splatter away and runs the explosion as it closes. Open resolves once the player has closed
    /// the notice.
    /// </summary>
    public class GenericModal
    {
        protected string _modalPrefabPath = "UI/GenericModal";
        protected string _header;
        protected string _body;

        private BackgroundSpinnerScreen _background;
        private GameObject _modalPrefab;
        private Promise _closed;

        public GenericModal(string heading, string body, GameObject camera, bool isTransparent)
        {
            _header = heading;
            _body = body;
            _background = new BackgroundSpinnerScreen(camera, isTransparent);
            _background.IsSpinnerVisible = false;
        }

        public Color SplatterColor
        {
            get { return _background.SplatterColor; }
            set { _background.SplatterColor = value; }
        }

        public bool ShouldExplode
        {
            get { return _background.ShouldExplode; }
            set { _background.ShouldExplode = value; }
        }

        public bool ShowSplatter { get; set; }

        /// <summary>
        /// Loaded on first use and placed on the overlay, so it shows and hides with it.
        /// </summary>
        protected GameObject GenericModalPrefab
        {
            get
            {
                if (_modalPrefab == null)
                {
                    _modalPrefab = Object.Instantiate(Resources.Load(_modalPrefabPath, typeof(GameObject))) as GameObject;
                    _modalPrefab.transform.SetParent(_background.OverlayBackground.transform, false);
                }
                return _modalPrefab;
            }
        }

        public IPromise Open()
        {
            _closed = new Promise();
            return _background.Show()
                .Then(() => ShowSplatter ? _background.DisplaySplat() : Promise.Resolved())
                .Then(() => Show())
                .Then(() => _closed);
        }

        protected virtual IPromise Show()
        {
            var animator = GenericModalPrefab.GetComponent<Animator>();
            animator.gameObject.SetActive(true);
            animator.Play("In", 0, 0.0f);

            var content = animator.transform.Find("Scroll View/Viewport/Content");
            content.Find("Heading").GetComponent<TMPro.TextMeshProUGUI>().text = _header;
            content.Find("Body").GetComponent<TMPro.TextMeshProUGUI>().text = _body;

            // A notice has nothing to refuse, so closing it counts as confirmed.
            animator.transform.Find("Scroll View/Cancel").GetComponent<Button>().onClick.AddListener(() => Close(true));
            return Promise.Resolved();
        }

        /// <summary>
        /// Plays the notice out and hides the overlay, then resolves Open, or rejects it with
        /// ModalException when the player declined.
        /// </summary>
        protected void Close(bool confirmed)
        {
            AnimationHelper.RunExitAnimation(GenericModalPrefab.GetComponent<Animator>(), "Out")
                .Then(() => _background.Hide())
                .Then(() =>
                {
                    Object.Destroy(_modalPrefab);
                    if (confirmed)
                    {
                        _closed.Resolve();
                    }
                    else
                    {
                        _closed.Reject(new ModalException());
                    }
                });
        }
    }
}
