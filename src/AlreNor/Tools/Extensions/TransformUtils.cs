using UnityEngine;
using System;

namespace AlreNor.Tools.Extensions
{
	public static class TransformUtils
	{
        public static void Reset(this Transform transform) {
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        public static void ApplyFrom(this Transform dst, Transform src) {
            dst.position = src.position;
            dst.rotation = src.rotation;
            dst.localScale = src.localScale;
        }
		
		// Clone a vector and return a new vector that has same value
		public static Vector3 Clone(this Vector3 src) {
			return new Vector3(src.x, src.y, src.z);
		}

		// Clone a vector and return a new vector that has same value
		public static Vector2 Clone(this Vector2 src) {
			return new Vector2(src.x, src.y);
		}
		
		// Convert Quaternion to Vector3
		public static Vector3 ToVector(this Quaternion quaternion) {
			return quaternion.eulerAngles;
        }
		
		// Convert Vector3 to Quaternion
		public static Quaternion ToQuaternion(this Vector3 vector) {
			return Quaternion.Euler(vector);
		}
		
		// Cast float to angle (Use Mathf.atan2)
		public static float ToAngle(this Vector2 vector2) {
			return Mathf.Atan2(vector2.y, vector2.x) * Mathf.Rad2Deg;
		}
		
		// Set the position of the transform by only putting the wanted value (Use for when you want to set the position of the object in dev without having t set all position values again)
		public static void SetPosition(this Transform transform, float x = Single.NaN, float y = Single.NaN, float z = Single.NaN) {
			var currentPos = transform.position;
			x = Single.IsNaN(x) ? currentPos.x : x;
			y = Single.IsNaN(y) ? currentPos.y : y;
			z = Single.IsNaN(z) ? currentPos.z : z;
			transform.position = new Vector3(x, y, z);
		}

        public static void SetLocalPosition(this Transform t, float x = Single.NaN, float y = Single.NaN, float z = Single.NaN)
        {
            var currentPos = t.localPosition;
            x = Single.IsNaN(x) ? currentPos.x : x;
            y = Single.IsNaN(y) ? currentPos.y : y;
            z = Single.IsNaN(z) ? currentPos.z : z;
            t.localPosition = new Vector3(x, y, z);
        }

        // Set the rotation of the transform by only putting the wanted value (Use for when you want to set the rotation of the object in dev without having t set all position values again)
        public static void SetRotation(this Transform t, float x = Single.NaN, float y = Single.NaN, float z = Single.NaN)
        {
            var current = t.rotation.eulerAngles;
            x = Single.IsNaN(x) ? current.x : x;
            y = Single.IsNaN(y) ? current.y : y;
            z = Single.IsNaN(z) ? current.z : z;
            t.rotation = Quaternion.Euler(x, y, z);
        }

		public static void SetLocalRotation(this Transform t, float x = Single.NaN, float y = Single.NaN, float z = Single.NaN)
		{
			var current = t.localRotation.eulerAngles;
			x = Single.IsNaN(x) ? current.x : x;
			y = Single.IsNaN(y) ? current.y : y;
			z = Single.IsNaN(z) ? current.z : z;
			t.localRotation = Quaternion.Euler(x, y, z);
		}

		// Set the scale of the transform by only putting the wanted value (Use for when you want to set the scale of the object in dev without having t set all position values again)
		public static void SetScale(this Transform t, float x = Single.NaN, float y = Single.NaN, float z = Single.NaN)
		{
			var current = t.localScale;
			x = Single.IsNaN(x) ? current.x : x;
			y = Single.IsNaN(y) ? current.y : y;
			z = Single.IsNaN(z) ? current.z : z;
			t.localScale = new Vector3(x, y, z);
		}

		// Set the every scale of the object with one value (basically set the same value in every value of the transform.scale of the object)
		public static void SetAllScale(this Transform t, float s) {
			t.localScale = new Vector3(s, s, s);
		}

        public static void ForAllChildren(this GameObject go, System.Action<Transform> action) {
            ForAllChildren(go.transform, action);
        }

        public static void ForAllChildren(this Transform t, System.Action<Transform> action) {
            foreach (Transform child in t) {
                action.Invoke(child);
            }
        }

        public static System.Collections.Generic.IEnumerable<GameObject> GetChildren(this GameObject go) {
            var children = new System.Collections.Generic.List<GameObject>();
            foreach (Transform child in go.transform) children.Add(child.gameObject);
            return children;
        }
        
        public static void SetScaleX(this GameObject go, float scaleX)
        {
			go.transform.SetScaleX(scaleX);
		}

        // Set localScale x of the transform
        public static void SetScaleX(this Transform t, float scaleX) {
			var current = t.localScale;
			current.x = scaleX;
			t.localScale = current;
		}

        public static void SetScaleY(this GameObject go, float scaleY) {
            go.transform.SetScaleY(scaleY);
        }
        
        // Set localScale y of the transform
        public static void SetScaleY(this Transform t, float scaleY) {
			var current = t.localScale;
			current.y = scaleY;
			t.localScale = current;
		}

        public static void SetScaleZ(this GameObject go, float scaleZ) {
            go.transform.SetScaleZ(scaleZ);
        }
        
        // Set localScale z of the transform
        public static void SetScaleZ(this Transform t, float scaleZ) {
			var current = t.localScale;
			current.z = scaleZ;
			t.localScale = current;
		}

        public static Vector3 To3(this Vector2 v, float z = 0) {
            return new Vector3(v.x, v.y, z);
        }

        public static Vector2 To2(this Vector3 v) {
            return new Vector2(v.x, v.y);
        }
	}
}
