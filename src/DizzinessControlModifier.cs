/*
 * On the local character each frame, turns dizziness into reduced ragdoll control and slower
 * movement. Control comes from an ease-in-out curve applied to dizziness remapped between the
 * wobble and collapse thresholds. Speed is the movement modifier recorded at Awake, scaled down
 * linearly over the same range.
 */
using System;
using UnityEngine;

namespace coopPlus
{
    // 直接控制角色在眩晕时的操作权限
    public class DizzinessControlModifier : MonoBehaviour
    {
        private Character character;
        private DizzinessTracker tracker;
        /// <summary>
        /// Captured once in Awake; each Update writes this base times a multiplier, so the
        /// multipliers never compound, and any other change to movementModifier is overwritten.
        /// </summary>
        private float originalMovementModifier;
        
        [Header("Control Loss Settings")]
        // 控制权随眩晕值非线性下降的曲线
        public AnimationCurve controlReductionCurve = AnimationCurve.EaseInOut(0, 1, 1, 0.3f);
        
        [Header("Thresholds")]
        [Range(0f, 1f)]
        public float wobbleStartThreshold = 0.15f;    // 开始轻微摇晃的眩晕值
        [Range(0f, 1f)]
        public float collapseThreshold = 1f;          // 开始完全倒下的眩晕值
        [Range(0f, 1f)]
        public float maxMovementReduction = 0.7f;     // 移动速度至少保留的比例
        
        
        private void Awake()
        {
            character = GetComponent<Character>();
            tracker = GetComponent<DizzinessTracker>();
            if (character != null && character.refs.movement != null)
            {
                originalMovementModifier = character.refs.movement.movementModifier;
            }
        }

        private void Update()
        {
            if (character == null || tracker == null || !character.IsLocal) return;
            
            float dizziness = tracker.dizzinessValue;
            
            // 直接控制角色眩晕控制权限（核心）
            float remappedDizziness = RemapDizzinessToCurve(dizziness);
            float controlPower = controlReductionCurve.Evaluate(remappedDizziness);
            // For example, dizziness 0.575 remaps to 0.5, and this curve's midpoint gives 0.65.
            character.data.ragdollControlClamp = Mathf.Clamp01(controlPower);
            
            // 调整移动速度（通过movementModifier）
            float movementMultiplier = 1f;
            if (dizziness > wobbleStartThreshold)
            {
                // 从wobbleStartThreshold到collapseThreshold的线性插值
                float t = Mathf.Clamp01((dizziness - wobbleStartThreshold) / (collapseThreshold - wobbleStartThreshold));
                // Moves speed from 1 down to maxMovementReduction; dizziness 0.575 gives 0.85 of
                // the base speed.
                movementMultiplier = Mathf.Lerp(1f, maxMovementReduction, t);
            }
            
            character.refs.movement.movementModifier = originalMovementModifier * movementMultiplier;
        }
        
        /// <summary>
        /// Returns 0 at or below the wobble threshold and 1 at or above collapse, which keeps the
        /// curve input within 0..1.
        /// </summary>
        private float RemapDizzinessToCurve(float dizziness)
        {
            // 把眩晕值映射到曲线的 0-1 区间
            if (dizziness <= wobbleStartThreshold) return 0f;
            if (dizziness >= collapseThreshold) return 1f;
            
            float t = (dizziness - wobbleStartThreshold) / (collapseThreshold - wobbleStartThreshold);
            return Mathf.Clamp01(t);
        }
        
    }
}
