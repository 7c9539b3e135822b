using UnityEngine;

namespace Jalvirel
{
    /// <summary>
    /// Scales objects uniformly so their combined renderer bounds fit inside a target box.
    /// </summary>
    public static class ObjectSizer
    {
        public enum ScaleMode
        {
            FromRootPosition,
            FromCenterOfObject
        }

        public static void ResizeObjects(GameObject[] targets, Vector3 targetBoundingBoxPerTarget, ScaleMode scalingMode)
        {
            foreach (var t in targets)
            {
                ResizeObject(t, targetBoundingBoxPerTarget, scalingMode);
            }
        }

        public static Bounds GetTotalBounds(GameObject rootObject)
        {
            var renderers = rootObject.GetComponentsInChildren<Renderer>();
            // Throws if the object has no Renderer in its hierarchy; the bounds are in world
            // space.
            Bounds bounds = renderers[0].bounds;

            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            return bounds;
        }

        public static void ResizeObject(GameObject rootObject, Vector3 targetBoundingBox, ScaleMode scalingMode)
        {
            var bounds = GetTotalBounds(rootObject);
            ResizeObject(rootObject, targetBoundingBox, scalingMode, bounds);
        }

        public static void ResizeObject(GameObject rootObject, Vector3 targetBoundingBox, ScaleMode scalingMode, Bounds referenceBoundsForRootObject)
        {
            // calculate the ratio difference of the bounds of all objects combined
            var ratios = new float[]{
                targetBoundingBox.x / referenceBoundsForRootObject.size.x,
                targetBoundingBox.y / referenceBoundsForRootObject.size.y,
                targetBoundingBox.z / referenceBoundsForRootObject.size.z
            };

            // Using the smallest ratio keeps the proportions and makes every axis fit. For
            // example, bounds of 2x1x4 with a target of 1x1x1 give ratios 0.5, 1 and 0.25, so the
            // scale is multiplied by 0.25.
            var minRatio = Mathf.Min(ratios);

            // scale object by that ratio
            rootObject.transform.localScale *= minRatio;

            // if the root object setting for position is set to center, then scale and move the root to compensate for scaling offset
            if ( scalingMode == ScaleMode.FromCenterOfObject )
            {
                // the world space vector between the object's root position (aka its pivot) and its center of mass, calculated from the bounding box
                // this will be larger for smaller object sizes (and smaller for larger sizes) , since I have to scale this quantity down,
                // and the root is fixed in place for these calculations. Thus, the small object will appear to float away from its root and 
                // larger objects may sink slightly (+Y down at the moment) under the floor.
                Vector3 scaleOffsetVector = referenceBoundsForRootObject.center - rootObject.transform.position;

                // move the object back towards its original position.  
                // Done by applying a translation vector to the root object's transform
                // that will counter-act the drift created in the scaling.
                // I have to scale this vector down to the size of the scaled object 
                Vector3 moveOffsetBackToRootObjPosition = scaleOffsetVector * minRatio;

                // 2. modify the root object's transform to move back towards its original pre-scaled center position.
                rootObject.transform.position += scaleOffsetVector - moveOffsetBackToRootObjPosition;
            }
        }       

    }

}
