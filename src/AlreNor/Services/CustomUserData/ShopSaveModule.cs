using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;

namespace AlreNor.Services.CustomUserData
{
    public class ShopSaveModule : DataSaveModule
    {
        private string activeElement;

        private List<string> unlockedElements;

        public ShopSaveModule() : base(-1, TIME_UNIT.Milliseconds, false)
        {
        }

        public string Activated => activeElement;

        /// <summary>
        /// Checks if the provided item is active in the shop.
        /// </summary>
        /// <param name="id"> The id of the item you're trying to see if active</param>
        public bool IsActive(string id)
        {
            if (activeElement == null) return false;
            return activeElement.Equals(id);
        }

        /// <summary>
        /// Checks if the provided item has been already unlocked
        /// </summary>
        /// <param name="id">The id of the item you're trying to see if it has been unlocked</param>
        public bool IsUnlocked(string id)
        {
            if (unlockedElements == null || unlockedElements.Count == 0) return false;
            return unlockedElements.Contains(id);
        }

        /// <summary>
        /// Unlocks an item if it is not unlocked yet.
        /// </summary>
        /// <param name="id"></param>
        public void Unlock(string id)
        {
            if (unlockedElements.Contains(id)) return;

            unlockedElements.Add(id);

        }

        /// <summary>
        /// Activates an item.
        /// The item must be already unlocked before being thrown in this function, or it will do nothing.
        /// </summary>
        /// <param name="id"></param>
        public void Activate(string id)
        {
            if (!unlockedElements.Contains(id)) return;

            activeElement = id;
        }

        /// <summary>
        /// Resets everything, the active item is now null and the shop is "reset" to a basic state
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            activeElement = null;
            unlockedElements = new List<string>();
        }

        public override void Init(JSONObject json)
        {
            activeElement = json["active_element"].AsString;
            var array = json["unlocked_elements"].AsArray;
            foreach (var node in array.Children)
            {
                unlockedElements.Add(node.AsString);
            }
        }

        public override JSONObject ToJSON()
        {
            var json = new JSONObject();
            if (activeElement != null)
            {
                json.Add("active_element", activeElement);
            }

            if (unlockedElements != null && unlockedElements.Count > 0)
            {
                var array = new JSONArray();
                foreach (var id in unlockedElements)
                {
                    array.Add(id);
                }

                json.Add("unlocked_elements", array);
            }

            return json;
        }
    }
}
