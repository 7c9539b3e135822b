/*
 * Converts Unity Bounds, LayerMask and Vector2/3/4 values to and from flat string-keyed
 * dictionaries for the JsonFx serializer. Each converter's CanConvert claims exact types only.
 * WriteJson turns the struct into named entries, and ReadJson rebuilds it from the same keys, so
 * each pair of methods must use the same key names. Every read goes through the dictionary
 * indexer, so a missing key throws KeyNotFoundException instead of giving zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoundsConverter : JsonFx.Json.JsonConverter

{
    public override bool CanConvert (System.Type type)
    {
        return type == typeof (Bounds);
    }

    /// <summary>
    /// Rebuilds the box from its center and half-size. Center is set first, and setting extents on
    /// a Bounds leaves the center as it is, so center (1,0,0) with extents (2,2,2) reads back
    /// spanning x from -1 to 3.
    /// </summary>
    public override object ReadJson (System.Type objectType, Dictionary<string, object> values)
    {
        var b = new Bounds ();
        b.center = new Vector3 (CastFloat (values ["cx"]), CastFloat (values ["cy"]), CastFloat (values ["cz"]));
        b.extents = new Vector3 (CastFloat (values ["ex"]), CastFloat (values ["ey"]), CastFloat (values ["ez"]));
        return b;
    }

    /// <summary>
    /// Extents are half the size, so a box 4 units wide is written with ex = 2.
    /// </summary>
    public override Dictionary<string, object> WriteJson (System.Type type, object value)
    {
        var v = (Bounds)value;
        var json = new Dictionary<string, object> ();
        json.Add ("cx", v.center.x);
        json.Add ("cy", v.center.y);
        json.Add ("cz", v.center.z);
        json.Add ("ex", v.extents.x);
        json.Add ("ey", v.extents.y);
        json.Add ("ez", v.extents.z);
        return json;
    }


}

public class LayerMaskConverter : JsonFx.Json.JsonConverter
{
    public override bool CanConvert (System.Type type)
    {
        return type == typeof (LayerMask);
    }

    public override object ReadJson (System.Type type, Dictionary<string, object> values)
    {
        // The stored value is unboxed straight to int, so it must arrive as a boxed int; the mask
        // bits then round-trip unchanged.
        return (LayerMask)(int)values["value"];
    }

    public override Dictionary<string, object> WriteJson (System.Type type, object value)
    {
        var json = new Dictionary<string, object> ();
        json.Add ("value", ((LayerMask)value).value);
        return json;
    }
}

public class VectorConverter : JsonFx.Json.JsonConverter
{
    public override bool CanConvert (System.Type type)
    {
        return type == typeof (Vector2) ||
        type == typeof (Vector3) ||
        type == typeof (Vector4);
    }

    public override object ReadJson (System.Type type, Dictionary<string, object> values)
    {
        if (type == typeof (Vector2)) {

            return new Vector2 (CastFloat (values ["x"]), CastFloat (values ["y"]));

        } else if (type == typeof (Vector3)) {

            return new Vector3 (CastFloat (values ["x"]), CastFloat (values ["y"]), CastFloat (values ["z"]));

        } else if (type == typeof (Vector4)){

            return new Vector4 (CastFloat (values ["x"]), CastFloat (values ["y"]), CastFloat (values ["z"]), CastFloat (values ["w"]));

        }

        throw new System.NotImplementedException ("Can only read Vector2,3,4. Not objects of type " + type);
    }

    /// <summary>
    /// Branches on the declared type passed in, not on the value's runtime type, so the cast in the
    /// chosen branch must match that type.
    /// </summary>
    public override Dictionary<string, object> WriteJson (System.Type type, object value)
    {

        if (type == typeof (Vector2)) {
            var v = (Vector2)value;
            var json = new Dictionary<string, object> ();
            json.Add ("x", v.x);
            json.Add ("y", v.y);
            return json;
        } else if (type == typeof (Vector3)) {
            var v = (Vector3)value;
            var json = new Dictionary<string, object> ();
            json.Add ("x", v.x);
            json.Add ("y", v.y);
            json.Add ("z", v.z);
            return json;
        } else if (type == typeof (Vector4)){
            var v = (Vector4)value;
            var json = new Dictionary<string, object> ();
            json.Add ("x", v.x);
            json.Add ("y", v.y);
            json.Add ("z", v.z);
            json.Add ("w", v.w);
            return json;
        }

        throw new System.NotImplementedException ("Can only write Vector2,3,4. Not objects of type " + type);
    }
}
