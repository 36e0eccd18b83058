/*
 * Shows a two-button confirmation dialog built on GenericModal with its own prefab. Show fills the
 * heading and amount texts, wires both cancel buttons to Close(false) and Confirm to Close(true),
 * and clears earlier listeners first.
 */
using RSG;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace EvmeLor.UI
{
    public class ConfirmationModal : GenericModal
    {
        public ConfirmationModal(string headingText, string bodyText, GameObject camera) : base(headingText, bodyText, camera, true)
        {
            _modalPrefabPath = "UI/ConfirmationModal";
        }

        /// <summary>
        /// Resolves at once, without waiting for the In animation started here.
        /// </summary>
        protected override IPromise Show()
        {
            var genericModalAnimatorComponent = GenericModalPrefab.GetComponent<Animator>();
            genericModalAnimatorComponent.gameObject.SetActive(true);
            genericModalAnimatorComponent.Play("In", 0, 0.0f);

            var modalTransform = genericModalAnimatorComponent.transform;

            var headingText = modalTransform.Find("Scroll View/Viewport/Content/Heading").GetComponent<TMPro.TextMeshProUGUI>();
            headingText.text = _header;

            var bodyText = modalTransform.Find("Scroll View/Viewport/Content/Amount").GetComponent<TMPro.TextMeshProUGUI>();
            bodyText.text = _body;

            // A second cancel control outside the content area also closes with false.
            modalTransform.Find("Scroll View/Cancel").GetComponent<Button>().onClick.RemoveAllListeners();
            modalTransform.Find("Scroll View/Cancel").GetComponent<Button>().onClick.AddListener(() => Close(false));
            
            SetupButtons(modalTransform);
            
            return Promise.Resolved();
        }

        /// <summary>
        /// Clearing each button's listeners before adding one keeps a reused prefab from calling
        /// Close twice per tap.
        /// </summary>
        private void SetupButtons(Transform modalTransform)
        {
            modalTransform.Find("Scroll View/Viewport/Content/Buttons/Cancel").GetComponent<Button>().onClick.RemoveAllListeners();
            modalTransform.Find("Scroll View/Viewport/Content/Buttons/Cancel").GetComponent<Button>().onClick.AddListener(() => Close(false));
            modalTransform.Find("Scroll View/Viewport/Content/Buttons/Confirm").GetComponent<Button>().onClick.RemoveAllListeners();
            modalTransform.Find("Scroll View/Viewport/Content/Buttons/Confirm").GetComponent<Button>().onClick.AddListener(() => Close(true));
        }
    }
}
