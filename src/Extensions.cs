using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.GameTools;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static AlreNor.Services.GameTools.Easings;
using Random = System.Random;

public static class Extensions
{
    #region Arrays

    public static T Random<T>(this T[] array)
    {
        if (array.Length <= 0)
            return default(T);

        return array[UnityEngine.Random.Range(0, array.Length)];
    }

    public static T Random<T>(this List<T> array)
    {
        if (array.Count <= 0)
            return default(T);

        return array[UnityEngine.Random.Range(0, array.Count)];
    }

    public static T Last<T>(this List<T> array)
    {
        if (array.Count <= 0)
            return default(T);

        return array[array.Count - 1];
    }

    public static T Last<T>(this T[] array)
    {
        if (array.Length <= 0)
            return default(T);

        return array[array.Length - 1];
    }

    public static T First<T>(this List<T> array)
    {
        if (array.Count <= 0)
            return default(T);

        return array[0];
    }

    public static T First<T>(this T[] array)
    {
        if (array.Length <= 0)
            return default(T);

        return array[0];
    }

    public static void Shuffle<T>(this IList<T> list)
    {
        Random rng = new Random();
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static void Shuffle<T>(this T[] list)
    {
        Random rng = new Random();
        int n = list.Length;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }


    public static void Print<T>(this List<T> list)
    {
        string s = string.Empty;
        for (int i = 0; i < list.Count; i++)
        {
            s += list[i];
            if (i < list.Count - 1)
            {
                s += ", ";
            }
        }

        Debug.LogWarning(s);
    }

    public static void Print<T>(this T[] list)
    {
        string s = string.Empty;
        for (int i = 0; i < list.Length; i++)
        {
            s += list[i];
            if (i < list.Length - 1)
            {
                s += ", ";
            }
        }

        Debug.LogWarning(s);
    }
	#endregion
    public static bool IsDestroyed(this GameObject gameObject)
    {
        return gameObject == null;
    }

    public static void ForAllChildren(this GameObject go, Action<Transform> action)
    {
        go.transform.ForAllChildren(action);
    }

    public static void ForAllChildren(this Transform t, Action<Transform> action)
    {
        foreach (Transform trans in t)
        {
            action.Invoke(trans);
        }
    }

    #region GameObject Tools

    /// <summary>
    /// Sets the scale.
    /// </summary>
    /// <param name="go">Gameobject.</param>
    /// <param name="scale">Scale.</param>
    public static void SetScale(this GameObject go, float scale)
    {
        go.transform.SetScale(scale);
    }

    /// <summary>
    /// Sets the scale.
    /// </summary>
    /// <param name="t">Transform.</param>
    /// <param name="scale">Scale.</param>
    public static void SetScale(this Transform t, float scale)
    {
        if (t == null)
            return;

        Vector3 temp = t.localScale;
        temp.x = scale;
        temp.y = scale;
        temp.z = scale;
        t.localScale = temp;
    }

    /// <summary>
    /// Sets the horizontal scale.
    /// </summary>
    /// <param name="go">Gameobject.</param>
    /// <param name="scaleX">Scale x.</param>
    public static void SetScaleX(this GameObject go, float scaleX)
    {
        go.transform.SetScaleX(scaleX);
    }

    /// <summary>
    /// Sets the horizontal scale.
    /// </summary>
    /// <param name="t">Transform.</param>
    /// <param name="scaleX">Scale x.</param>
    public static void SetScaleX(this Transform t, float scaleX)
    {
        Vector3 temp = t.localScale;
        temp.x = scaleX;
        t.localScale = temp;
    }

    /// <summary>
    /// Sets the vertical scale.
    /// </summary>
    /// <param name="go">Gameobject.</param>
    /// <param name="scaleY">Scale y.</param>
    public static void SetScaleY(this GameObject go, float scaleY)
    {
        go.transform.SetScaleY(scaleY);
    }

    /// <summary>
    /// Sets the vertical scale.
    /// </summary>
    /// <param name="t">Transform.</param>
    /// <param name="scaleY">Scale y.</param>
    public static void SetScaleY(this Transform t, float scaleY)
    {
        Vector3 temp = t.localScale;
        temp.y = scaleY;
        t.localScale = temp;
    }

    /// <summary>
    /// Sets the depth scale.
    /// </summary>
    /// <param name="go">Gameobject.</param>
    /// <param name="scaleZ">Scale z.</param>
    public static void SetScaleZ(this GameObject go, float scaleZ)
    {
        go.transform.SetScaleZ(scaleZ);
    }

    /// <summary>
    /// Sets the depth scale.
    /// </summary>
    /// <param name="t">Transform.</param>
    /// <param name="scaleZ">Scale z.</param>
    public static void SetScaleZ(this Transform t, float scaleZ)
    {
        Vector3 temp = t.localScale;
        temp.z = scaleZ;
        t.localScale = temp;
    }

    /// <summary>
    /// Sets the position.
    /// </summary>
    /// <param name="go">Gameobject.</param>
    /// <param name="pos">Position.</param>
    public static void SetPosition(this GameObject go, Vector3 pos)
    {
        go.transform.position = pos;
    }

    /// <summary>
    /// Sets the position.
    /// </summary>
    /// <param name="t">Transform.</param>
    /// <param name="pos">Position.</param>
    public static void SetPosition(this Transform t, Vector3 pos)
    {
        t.position = pos;
    }

    /// <summary>
    /// Sets the horizontal position.
    /// </summary>
    /// <param name="go">Gameobject.</param>
    /// <param name="posX">Position x.</param>
    public static void SetPositionX(this GameObject go, float posX)
    {
        go.transform.SetPositionX(posX);
    }

    /// <summary>
    /// Sets the horizontal position.
    /// </summary>
    /// <param name="t">Transform.</param>
    /// <param name="posX">Position x.</param>
    public static void SetPositionX(this Transform t, float posX)
    {
        Vector3 temp = t.position;
        temp.x = posX;
        t.position = temp;
    }

    /// <summary>
    /// Sets the vertical position.
    /// </summary>
    /// <param name="go">Gameobject.</param>
    /// <param name="posY">Position y.</param>
    public static void SetPositionY(this GameObject go, float posY)
    {
        go.transform.SetPositionY(posY);
    }

    /// <summary>
    /// Sets the vertical position.
    /// </summary>
    /// <param name="t">Transform.</param>
    /// <param name="posY">Position y.</param>
    public static void SetPositionY(this Transform t, float posY)
    {
        Vector3 temp = t.position;
        temp.y = posY;
        t.position = temp;
    }

    /// <summary>
    /// Sets the depth position.
    /// </summary>
    /// <param name="go">Gameobject.</param>
    /// <param name="posZ">Position z.</param>
    public static void SetPositionZ(this GameObject go, float posZ)
    {
        go.transform.SetPositionZ(posZ);
    }

    /// <summary>
    /// Sets the depth posistion.
    /// </summary>
    /// <param name="t">Transform.</param>
    /// <param name="posZ">Position z.</param>
    public static void SetPositionZ(this Transform t, float posZ)
    {
        Vector3 temp = t.position;
        temp.z = posZ;
        t.position = temp;
    }

    /// <summary>
    /// Sets the position.
    /// </summary>
    /// <param name="go">Gameobject.</param>
    /// <param name="pos">Position.</param>
    public static void SetLocalPosition(this GameObject go, Vector3 pos)
    {
        go.transform.localPosition = pos;
    }

    /// <summary>
    /// Sets the position.
    /// </summary>
    /// <param name="t">Transform.</param>
    /// <param name="pos">Position.</param>
    public static void SetLocalPosition(this Transform t, Vector3 pos)
    {
        t.localPosition = pos;
    }

    /// <summary>
    /// Sets the horizontal position.
    /// </summary>
    /// <param name="go">Gameobject.</param>
    /// <param name="posX">Position x.</param>
    public static void SetLocalPositionX(this GameObject go, float posX)
    {
        go.transform.SetLocalPositionX(posX);
    }

    /// <summary>
    /// Sets the horizontal position.
    /// </summary>
    /// <param name="t">Transform.</param>
    /// <param name="posX">Position x.</param>
    public static void SetLocalPositionX(this Transform t, float posX)
    {
        Vector3 temp = t.localPosition;
        temp.x = posX;
        t.localPosition = temp;
    }

    /// <summary>
    /// Sets the vertical position.
    /// </summary>
    /// <param name="go">Gameobject.</param>
    /// <param name="posY">Position y.</param>
    public static void SetLocalPositionY(this GameObject go, float posY)
    {
        go.transform.SetLocalPositionY(posY);
    }

    /// <summary>
    /// Sets the vertical position.
    /// </summary>
    /// <param name="t">Transform.</param>
    /// <param name="posY">Position y.</param>
    public static void SetLocalPositionY(this Transform t, float posY)
    {
        Vector3 temp = t.localPosition;
        temp.y = posY;
        t.localPosition = temp;
    }

    /// <summary>
    /// Sets the depth position.
    /// </summary>
    /// <param name="go">Gameobject.</param>
    /// <param name="posZ">Position z.</param>
    public static void SetLocalPositionZ(this GameObject go, float posZ)
    {
        go.transform.SetLocalPositionZ(posZ);
    }

    /// <summary>
    /// Sets the depth posistion.
    /// </summary>
    /// <param name="t">Transform.</param>
    /// <param name="posZ">Position z.</param>
    public static void SetLocalPositionZ(this Transform t, float posZ)
    {
        Vector3 temp = t.localPosition;
        temp.z = posZ;
        t.localPosition = temp;
    }

    #endregion

    #region Time Scaling
    /// <summary>
    /// Changes the timescale.
    /// </summary>
    /// <param name="timeScale">Time scale.</param>
    public static void SetTimeScale(float timeScale)
    {
        Time.timeScale = timeScale;
        Time.fixedDeltaTime = 0.02f * timeScale;
    }
    #endregion

    #region Int Count To
    /// <summary>
    /// Changes the int to a target int over time.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="duration">Duration.</param>
    public static void CountTo(this int start, int target, float duration, Action<int> stepAction, Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear)
    {
        MainThreadExecutor.instance.StartCoroutine(IntSubCountTo(start, target, duration, stepAction, finishAction, easing));
    }

    static IEnumerator IntSubCountTo(int start, int target, float duration, Action<int> stepAction, Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear)
    {
        float diff = (target - start);
        float initialValue = start;
        float lastTime = Time.realtimeSinceStartup;
        float timer = 0;
        while (timer < duration)
        {
            float progress = timer / duration;
            progress = progress.Interpolate(easing);
            start = (int)(initialValue + (progress * (diff)));
            stepAction(start);
            yield return null;
            timer += Time.realtimeSinceStartup - lastTime;
            lastTime = Time.realtimeSinceStartup;
        }
        stepAction(target);
        if (finishAction != null)
            finishAction();
    }
    #endregion

    #region Float Count To
    /// <summary>
    /// Changes the float to a target float over time.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="duration">Duration.</param>
    public static void CountTo(this float start, float target, float duration, Action<float> stepAction, Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear)
    {
        MainThreadExecutor.instance.StartCoroutine(FloatSubCountTo(start, target, duration, stepAction, finishAction, easing));
    }

    static IEnumerator FloatSubCountTo(float start, float target, float duration, Action<float> stepAction, Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear)
    {
        float diff = (target - start);
        float initialValue = start;
        float lastTime = Time.realtimeSinceStartup;
        float timer = 0;
        while (timer < duration)
        {
            float progress = timer / duration;
            progress = progress.Interpolate(easing);
            start = initialValue + (progress * (diff));
            stepAction(start);
            yield return null;
            timer += Time.realtimeSinceStartup - lastTime;
            lastTime = Time.realtimeSinceStartup;
        }
        stepAction(target);
        if (finishAction != null)
            finishAction();
    }
    #endregion

    #region 2D Movement
    /// <summary>
    /// Move from a start Vector2 to a target position over time.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="duration">Duration.</param>
    public static void MoveTo(this Vector2 start, Vector2 target, float duration, Action<Vector2> stepAction, Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear)
    {
        Vector2 diff = target - start;
        CountTo(0f, 1f, duration, (val) => { stepAction(start + diff * val); }, finishAction, easing);
    }

    /// <summary>
    /// Multiply a Vector2 A with a Vector2 B.
    /// </summary>
    public static Vector2 Multiply(this Vector2 a, Vector2 b)
    {
        return new Vector2(a.x * b.x, a.y * b.y);
    }
    #endregion

    #region 3D Movement
    /// <summary>
    /// Move from a start vector3 to a target position over time.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="duration">Duration.</param>
    public static void MoveTo(this Vector3 start, Vector3 target, float duration, Action<Vector3> stepAction, Action finishAction = null, EasingFunctions easing = EasingFunctions.Linear)
    {
        Vector3 diff = target - start;
        CountTo(0f, 1f, duration, (val) => { stepAction(start + diff * val); }, finishAction, easing);
    }

    /// <summary>
    /// Multiply a vector3 A with a vector3 B.
    /// </summary>
    public static Vector3 Multiply(this Vector3 a, Vector3 b)
    {
        return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }
    #endregion

    #region Execute with delay
    public static void ExecuteWithDelay(this MonoBehaviour mono, float delay, Action action, bool usesRealTime = false)
    {
        mono.StartCoroutine(subExecuteWithDelay(delay, action, usesRealTime));
    }

    private static IEnumerator subExecuteWithDelay(float delay, Action action, bool usesRealTime = false)
    {
        if (delay > 0)
        {
            if (usesRealTime)
                yield return new WaitForSecondsRealtime(delay);
            else
                yield return new WaitForSeconds(delay);
        }
        action.Invoke();
    }
    #endregion

    #region Check UI
    /// <summary>
    /// Checks if the touch is over an active UI button.
    /// </summary>
    /// <param name="es">Es.</param>
    /// <returns>True if a UI button is under the pointer</returns>
    public static bool IsTouchOverUIObject(this EventSystem es)
    {
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, results);

        foreach (var item in results)
        {
            if (item.gameObject.activeInHierarchy && item.gameObject.GetComponent<Button>() != null)
            {
                return true;
            }
        }

        return false;
    }

	#endregion

	public static void SetAndStretchToParentSize(this RectTransform _mRect)
    {
        RectTransform parent = _mRect.parent.GetComponent<RectTransform>();
        _mRect.anchoredPosition = Vector2.zero;
        _mRect.anchorMin = new Vector2(0, 0);
        _mRect.anchorMax = new Vector2(1, 1);
        _mRect.pivot = new Vector2(0.5f, 0.5f);
        _mRect.offsetMin = new Vector2(_mRect.offsetMin.x, 0);
        _mRect.offsetMax = new Vector2(_mRect.offsetMax.x, 0);
        _mRect.sizeDelta = new Vector2(0, 0);

    }
}
