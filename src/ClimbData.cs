/*
 * Holds one climb's start and end time, stamina and bonus stamina, and derives its duration and
 * combined loss from them.
 */
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace coopPlus
{
    public class ClimbData
    {
        public float StartTime { get; set; }
        public float EndTime { get; set; }
        public float StartStamina { get; set; }
        public float EndStamina { get; set; }
        public float StartBonus { get; set; }
        public float EndBonus { get; set; }

        public float Duration => EndTime - StartTime;
        /// <summary>
        /// Bonus stamina is included; example: a start of 0.8 + 0.1 and an end of 0.5 + 0 give a
        /// loss of 0.4.
        /// </summary>
        public float TotalStaminaLost => (StartStamina + StartBonus) - (EndStamina + EndBonus);

        public float TotalStartStamina => StartStamina + StartBonus;

        public void Reset()
        {
            StartTime = 0f;
            EndTime = 0f;
            // Start and end get equal values, so a reset record reports zero loss and zero
            // duration.
            StartStamina = 1f;
            EndStamina = 1f;
            StartBonus = 0f;
            EndBonus = 0f;
        }

        public void RecordStart(float time, float stamina, float bonus)
        {
            StartTime = time;
            StartStamina = stamina;
            StartBonus = bonus;
        }

        public void RecordEnd(float time, float stamina, float bonus)
        {
            EndTime = time;
            EndStamina = stamina;
            EndBonus = bonus;
        }
    }
}
