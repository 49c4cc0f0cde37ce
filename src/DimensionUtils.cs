/*
 * Maps objects to the Positive or Negative dimension through layer names and lets callers read,
 * set or flip that dimension. Reads parse the layer name into the enum. Writes look up the layer
 * named after the enum value, assign it and notify the object's components by message, optionally
 * walking down the child hierarchy.
 */
using UnityEngine;

/// <summary>
/// The two dimensions; objects belong to one through the layer of the same name.
/// </summary>
public enum Dimension {
    None,
    Positive,
    Negative
}

public static class DimensionUtils {
    public static Dimension GetOppositeDimension (this Dimension dimension) {
        if (dimension == Dimension.Positive) return Dimension.Negative;
        if (dimension == Dimension.Negative) return Dimension.Positive;
        return dimension; // for 'None'
    }

    public static Dimension NameToDimension (string name) {
        // Enum.Parse throws if the name is not a member, so reading the dimension of an object on
        // a layer such as Default fails.
        return (Dimension) System.Enum.Parse(typeof(Dimension), name);
    }

    public static string DimensionToName (Dimension dimension) {
        return dimension.ToString();
    }

    public static int NameToLayer (string name) {
        return LayerMask.NameToLayer(name);
    }

    public static string LayerToName (int layer) {
        return LayerMask.LayerToName(layer);
    }

    public static int DimensionToLayer (Dimension dimension) {
        // Dimension.None resolves to a layer literally named None.
        return NameToLayer(DimensionToName(dimension));
    }

    public static Dimension LayerToDimension (int layer) {
        return NameToDimension(LayerToName(layer));
    }

    public static Dimension GetDimension (this GameObject go) {
        return LayerToDimension(go.layer);
    }

    public static Dimension GetDimension (this Component component) {
        return component.gameObject.GetDimension();
    }

    public static void SetDimension (this GameObject go, Dimension dimension, bool recursive = false) {
        // Objects on the Dummies layer are left alone, and because this returns before the
        // recursion, their children are skipped too.
        if (LayerToName(go.layer) == "Dummies") {
            return;
        }
        var prevLayer = go.layer;
        var newLayer = DimensionToLayer(dimension);
        go.layer = newLayer;
        // OnDimensionSet reaches the object's components on every call, OnDimensionChanged only
        // when the layer actually differs.
        go.SendMessage("OnDimensionSet", dimension, SendMessageOptions.DontRequireReceiver);
        if (prevLayer != newLayer) {
            go.SendMessage("OnDimensionChanged", dimension, SendMessageOptions.DontRequireReceiver);
        }
        if (recursive) {
            // Iterating a Transform yields only its direct children; each one recurses in turn.
            foreach (Transform t in go.transform) {
                t.SetDimension(dimension, recursive);
            }
        }
    }

    public static void SetDimension (this Component component, Dimension dimension, bool recursive = false) {
        component.gameObject.SetDimension(dimension, recursive);
    }

    public static void ToggleDimension (this GameObject go, bool recursive = false) {
        go.SetDimension(go.GetDimension().GetOppositeDimension(), recursive);
    }

    public static void ToggleDimension (this Component component, bool recursive = false) {
        component.gameObject.ToggleDimension(recursive);
    }
}
