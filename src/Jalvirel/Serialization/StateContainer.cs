using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using System;





namespace Jalvirel.Serialization
{

    /// <summary>
    /// This is used as a wrapper around one of the ItemState subclasses so it can be serialized, sent to other devices,
    /// and applied back to its target when received.
    /// </summary>
    public class StateContainer
    {
        [JsonIgnore]
        private static string myId; //This machine's unique ID, stamped on every StateContainer it creates

        public string sender;

        /// <summary>Null if this Container isn't wrapping an instance of ToggleState</summary>
        public ToggleState tgl;

        /// <summary>Null if this Container isn't wrapping an instance of MaterialState</summary>
        public MaterialState mtl;

        /// <summary>Null if this Container isn't wrapping an instance of TransformState</summary>
        public TransformState trn;

        /// <summary>Null if this Container isn't wrapping an instance of Create/DestroyState</summary>
        public CreateDestroyState cd;

        /// <summary>Null if this Container isn't wrapping an instance of TextState</summary>
        public TextState txt;


        /// <summary>Null if this Container isn't wrapping an instance of LineState</summary>
        public LineState lin;


        /// <summary>Null if this Container isn't wrapping an instance of ContainerState</summary>
        public ContainerState con;


        /// <summary>Null if this Container isn't wrapping an instance of ShapeState</summary>
        public ShapeState shp;


        /// <summary>
        /// myId is made once per runtime on the first construction and stamped as sender on every
        /// container.
        /// </summary>
        public StateContainer()
        {
            if (myId == null)
            {
                myId = System.Guid.NewGuid().ToString();
            }

            sender = myId;
        }
        /// <summary>
        /// Only the first matching type is stored. A null or unknown state leaves every field null.
        /// </summary>
        public StateContainer(ItemState state) : this()
        {
            if (state is ToggleState)
                tgl = state as ToggleState;
            else if (state is MaterialState)
                mtl = state as MaterialState;
            else if (state is CreateDestroyState)
                cd = state as CreateDestroyState;
            else if (state is TransformState)
                trn = state as TransformState;
            else if (state is TextState)
                txt = state as TextState;
            else if (state is LineState)
                lin = state as LineState;
            else if (state is ContainerState)
                con = state as ContainerState;
            else if (state is ShapeState)
                shp = state as ShapeState;
        }


        public void ApplyModificationBackToTarget()
        {
            // Packets carrying this runtime's own id are dropped so a change is not applied twice.
            if (this.sender == myId)
            {
                // We are the sender, and are getting our own packet back from some other device
                // This will occur in cases with background push and pulling of updates that we sent, for example ContainerStates
                JalvirelDebug.LogWarning("Got own packet back from server!");
                return;
            }

            // Applied through a task, so it runs on a later frame and only after any scene load
            // ends.
            new Task(this.ApplyWhenNotLoading());



        }

        /// <summary>
        /// Waits for loading to finish, then applies each non-null state in this fixed order,
        /// toggle first and shape last.
        /// </summary>
        private IEnumerator ApplyWhenNotLoading()
        {
            yield return new WaitUntil( () => !JalvirelSceneManager.IsLoadingScene );

            if (tgl != null)
                tgl.ApplyModificationBackToTarget();
            if (mtl != null)
                mtl.ApplyModificationBackToTarget();
            if (trn != null)
                trn.ApplyModificationBackToTarget();
            if (cd != null)
                cd.ApplyModificationBackToTarget();
            if (txt != null)
                txt.ApplyModificationBackToTarget();
            if (lin != null)
                lin.ApplyModificationBackToTarget();
            if (con != null)
                con.ApplyModificationBackToTarget();
            if (shp != null)
                shp.ApplyModificationBackToTarget();
        }

        /// <summary>
        /// The output includes sender, which receivers compare against their own id.
        /// </summary>
        public string Serialize()
        {
            return JsonFx.Json.JsonWriter.Serialize(this);
        }

    }
}
