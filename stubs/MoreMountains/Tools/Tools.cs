// Stand-in for MoreMountains.Tools helpers (state machine, debug raycasts, extensions, maths,
// layers, fades, inspector attributes): not the real MoreMountains library.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MoreMountains.Tools
{
    public class MMStateMachine<T> where T : struct, IComparable, IConvertible, IFormattable
    {
        public GameObject Target;
        public T CurrentState { get; protected set; }
        public T PreviousState { get; protected set; }

        /// <summary>
        /// triggerEvents is ignored in this stub: ChangeState only records the current and previous
        /// state and raises no state-change event, unlike the MoreMountains machine.
        /// </summary>
        public MMStateMachine(GameObject target, bool triggerEvents) { Target = target; }

        public virtual void ChangeState(T newState)
        {
            if (EqualityComparer<T>.Default.Equals(newState, CurrentState)) return;
            PreviousState = CurrentState;
            CurrentState = newState;
        }
    }

    public static class MMDebug
    {
        /// <summary>
        /// color and drawGizmo are ignored here, while the MoreMountains version also draws the ray
        /// when drawGizmo is set.
        /// </summary>
        public static RaycastHit2D RayCast(Vector2 rayOriginPoint, Vector2 rayDirection, float rayDistance, LayerMask mask, Color color, bool drawGizmo = false)
        {
            return Physics2D.Raycast(rayOriginPoint, rayDirection, rayDistance, mask);
        }
    }

    public static class MMExtensions
    {
        public static T MMGetComponentNoAlloc<T>(this GameObject @this) where T : Component { return @this.GetComponent<T>(); }

        /// <summary>No animator controller runs here, so every parameter exists.</summary>
        public static void AddAnimatorParameterIfExists(this Animator animator, string parameterName, AnimatorControllerParameterType type, List<string> parameterList)
        {
            if (animator != null && !parameterList.Contains(parameterName)) parameterList.Add(parameterName);
        }

        public static void AddAnimatorParameterIfExists(this Animator animator, string parameterName, out int parameter, AnimatorControllerParameterType type, List<int> parameterList)
        {
            // The hash here is string.GetHashCode, not Animator.StringToHash as in MoreMountains,
            // so these ints are not Unity's parameter hashes.
            parameter = parameterName.GetHashCode();
            if (animator != null && !parameterList.Contains(parameter)) parameterList.Add(parameter);
        }

        public static void UpdateAnimatorBool(this Animator animator, string parameterName, bool value, List<string> parameterList)
        {
            if (parameterList.Contains(parameterName)) animator.SetBool(parameterName, value);
        }

        public static void UpdateAnimatorBool(this Animator animator, string parameterName, bool value) { animator.SetBool(parameterName, value); }

        public static Vector2 MMRotate(this Vector2 vector, float angleInDegrees)
        {
            float a = angleInDegrees * Mathf.Deg2Rad, cos = Mathf.Cos(a), sin = Mathf.Sin(a);
            return new Vector2(cos * vector.x - sin * vector.y, sin * vector.x + cos * vector.y);
        }
    }

    public static class MMMaths
    {
        public static float Remap(float x, float A, float B, float C, float D) { return C + (x - A) / (B - A) * (D - C); }
    }

    public static class MMLayers
    {
        public static bool LayerInLayerMask(int layer, LayerMask layerMask) { return ((1 << layer) & layerMask) != 0; }
    }

    public static class MMFade
    {
        public static IEnumerator FadeImage(Image target, float duration, Color color) { return Fade(target, duration, color); }
        public static IEnumerator FadeText(Text target, float duration, Color color) { return Fade(target, duration, color); }

        /// <summary>Turns the graphic's colour to the given one over the duration (game time).</summary>
        static IEnumerator Fade(Graphic target, float duration, Color color)
        {
            if (target == null) yield break;
            Color start = target.color;
            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                target.color = Color.Lerp(start, color, t / duration);
                yield return null;
            }
            target.color = color;
        }
    }

    // Inspector attributes: they only describe fields to the editor.
    public class MMReadOnlyAttribute : PropertyAttribute { }
    public class MMInspectorButtonAttribute : PropertyAttribute { public MMInspectorButtonAttribute(string methodName) { } }
    public class MMConditionAttribute : PropertyAttribute { public MMConditionAttribute(string conditionBoolean, bool hideInInspector = false) { } }
}
