/*
 * Base component for a spawnable pattern piece; its entry and exit height flags and its end
 * transform let a spawner chain pieces. Awake caches the transform and calls the Init hook. Spawn
 * and Despawn set IsSpawned around the AfterSpawn and BeforeDespawn hooks, and Despawn destroys
 * the game object. CheckBeforeSpawn instantiates a copy marked as a clone and records it in this
 * object's Clones list.
 */
using UnityEngine;
using RSG;
using System.Collections.Generic;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    public abstract class PatternController : MonoBehaviour
    {
        [EnumFlag]
        public HeightPosition entryPositions = HeightPosition.All;
        [EnumFlag]

        public HeightPosition exitPositions = HeightPosition.All;


        [HideInInspector]
        public Transform MyTransform { get; private set; }
        public Transform EndObject;

        private List<PatternController> Clones;

        private bool IsClone;

        protected bool IsSpawned;

        public PatternController CheckBeforeSpawn()
        {
            if (Clones == null)
            {
                Clones = new List<PatternController>();
            }
            PatternController checker = null;
            // The copy has no parent and runs its own Awake, so its MyTransform is set.
            checker = Instantiate(this, null);
            checker.IsClone = true;
            Clones.Add(checker);
            return checker;
        }

        void Awake()
        {
            MyTransform = transform;
            Init();
        }

        public Transform GetEndPoint()
        {
            return EndObject;
        }
        public void Spawn()
        {
            IsSpawned = true;
            AfterSpawn();
        }

        protected virtual void Init()
        {
        }

        public void Despawn()
        {
            BeforeDespawn();
            IsSpawned = false;
            // BeforeDespawn runs while the game object still exists.
            Destroy(gameObject);
        }

        protected abstract void AfterSpawn();

        protected abstract void BeforeDespawn();

        /// <summary>
        /// Keeps MyTransform set in the editor, where Awake has not run.
        /// </summary>
        void OnValidate()
        {
            MyTransform = transform;
        }
    }
}
