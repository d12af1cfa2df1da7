/*
 * Fills a TextMeshPro dropdown with the names of the objects from the cosmetic controller's hat
 * list, adds a trailing "Select Hat" entry, and turns a choice into an EnableHat call. Start must
 * run before ChangeHat, because Start fetches the dropdown. The placeholder is always the last
 * option, and the selection returns to it after every pick.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MyBlocks.PlayerAsset.Demo
{
    public class DropDownHat : MonoBehaviour
    {
        public CosmeticController cosmeticController;
        TMP_Dropdown m_dropdown;

        void Start()
        {
            m_dropdown = GetComponent<TMP_Dropdown>();
            m_dropdown.ClearOptions();

            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

            // Options are added in hat-list order, so dropdown index n names hat n.
            foreach (GameObject hat in cosmeticController.GetHatList())
            {
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
                option.text = hat.name;
                options.Add(option);
            }

            TMP_Dropdown.OptionData defaultOption = new TMP_Dropdown.OptionData();
            defaultOption.text = "Select Hat";

            options.Add(defaultOption);
            m_dropdown.AddOptions(options);
            // Options.Count is one past the last index; the dropdown clamps it, so the placeholder
            // shows as selected.
            m_dropdown.value = m_dropdown.options.Count;
        }

        public void OnSelectDropdown()
        {
            Debug.Log("Opened");
        }

        public void ChangeHat()
        {
            // Picking the placeholder, or the selection landing back on it, does nothing.
            if (m_dropdown.value == m_dropdown.options.Count - 1)
            {
                return;
            }

            // The dropdown index can be used as a hat index because the placeholder comes after
            // every hat.
            cosmeticController.EnableHat(m_dropdown.value);
            m_dropdown.value = m_dropdown.options.Count;
            m_dropdown.RefreshShownValue();
        }
    }
}
