/*
 * Keeps one child vessel from Vessels active at a time and derives its display name, photo key and
 * photo points from the selection clamped to 0..3. It resizes a sibling OceanBuoyancy to fit the
 * chosen hull. Each frame it sways every sail and ensign transform around the rest rotation
 * captured in Awake.
 */
using System.Linq;
using UnityEngine;

namespace LighthouseGame
{
    /// <summary>Exactly one authored coastal vessel remains mounted, animated and photographable.</summary>
    public class CoastalFleet : MonoBehaviour
    {
        static readonly string[] PhotoKeys = { "boat", "boat-frigate", "boat-barque", "boat-steamer" };
        public Transform[] Vessels;
        public int Selected;

        Transform[] sails;
        Quaternion[] rest;

        public string VesselName => new[] { "Лоцманский катер", "Фрегат «Меридиан»",
            "Барк «Пилигрим»", "Пароход «Северный»" }[Mathf.Clamp(Selected, 0, 3)];

        public string PhotoKey => PhotoKeys[Mathf.Clamp(Selected, 0, 3)];
        /// <summary>
        /// Points rise by 20 per index: index 0 gives 60 and index 3 gives 120.
        /// </summary>
        public int PhotoPoints => 60 + 20 * Mathf.Clamp(Selected, 0, 3);

        void Awake()
        {
            // Searches inactive children too, so sails on hidden vessels are gathered once here
            // and sway as soon as their vessel is shown.
            sails = GetComponentsInChildren<Transform>(true)
                .Where(t => t.name.StartsWith("ANIM_Sail") || t.name.StartsWith("ANIM_Ensign")).ToArray();
            rest = sails.Select(t => t.localRotation).ToArray();
            Select(Selected);
        }

        public void Select(int kind)
        {
            // Adding Length before the modulo wraps one step either side: with four vessels, kind
            // -1 becomes 3 and kind 4 becomes 0.
            Selected = (kind + Vessels.Length) % Vessels.Length;
            for (int i = 0; i < Vessels.Length; i++)
                Vessels[i].gameObject.SetActive(i == Selected);
            if (TryGetComponent(out OceanBuoyancy buoyancy))
            {
                // Index 0 gets a 14 by 4 query footprint; later indices share width 11, and index
                // 3 or above gets length 56.
                buoyancy.Length = Selected == 0 ? 14 : Selected == 1 ? 44 : Selected == 2 ? 51 : 56;
                buoyancy.Width = Selected == 0 ? 4 : 11;
            }
        }

        void Update()
        {
            if (sails == null) return;
            // The per-index phase offset keeps neighbouring sails out of step. Multiplying onto
            // the stored rest pose keeps the sway from drifting, with peaks of 1.7 degrees about x
            // and 2.2 degrees about y.
            for (int i = 0; i < sails.Length; i++)
                sails[i].localRotation = rest[i] * Quaternion.Euler(Mathf.Sin(Time.time * 1.4f + i) * 1.7f,
                    Mathf.Sin(Time.time * 0.8f + i) * 2.2f, 0);
        }
    }
}
