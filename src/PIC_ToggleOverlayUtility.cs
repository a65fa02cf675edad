/*
 * Builds a UI texture entry for the check mark drawn on a Command_Toggle gizmo, so a toggle
 * button's overlay can be listed like any other UI texture. TryMakeToggleOverlayInfo reads the
 * toggle state, asks FindToggleOverlayTexture for the matching on or off texture, and places a
 * 24-pixel rect in the gizmo's top-right corner. The lookup first tries four exact static field
 * names. If none of them gives a texture, it scans every loaded type for a static Texture field
 * whose name looks like a check or toggle texture. Only that scan records the found texture in
 * PIC_TextureSourceDB.
 */
using System;
using System.Linq;
using System.Reflection;
using PIC;
using UnityEngine;
using Verse;

public static class PIC_ToggleOverlayUtility
{
    public static PIC_UITextureInfo TryMakeToggleOverlayInfo(
        Command command,
        Rect gizmoRect,
        int index)
    {
        // Any other command gives null, so callers get an entry only for toggles.
        if (!(command is Command_Toggle))
            return null;

        // Both stay false unless the isActive delegate is read and run. If the member is not a
        // Func<bool>, or the call throws, the state is reported as Unknown and the OFF texture is
        // looked up.
        bool active = false;
        bool stateKnown = false;

        // 게임 본체 Command_Toggle 실제 구조:
        // Command_Toggle.isActive (Func<bool>)
        try
        {
            object fieldValue = PIC_Reflection.GetMemberValue(command, "isActive");
            if (fieldValue is Func<bool> func)
            {
                active = func();
                stateKnown = true;
            }
        }
        catch
        {
        }

        Texture overlay = FindToggleOverlayTexture(active);

        // The check sits 3 pixels in from the gizmo's right and top edges. For a gizmo at x 100
        // with width 75, xMax is 175, so the 24-pixel square spans x 148 to 172.
        Rect checkRect =
            new Rect(
                gizmoRect.xMax - 27f,
                gizmoRect.y + 3f,
                24f,
                24f);

        string state = stateKnown ? (active ? "ON / green check overlay" : "OFF / red X overlay") : "Unknown";
        string sourceLine;
        string name;
        if (overlay != null)
        {
            name = overlay.name;
            sourceLine = PIC_TextureSourceDB.DescribeTexture(overlay);
        }
        else
        {
            // With no texture found, a fixed name still tells ON from OFF; an unknown state is
            // named as OFF.
            name = stateKnown && active ? "ToggleOverlay_ON" : "ToggleOverlay_OFF";
            sourceLine = "Virtual Command_Toggle overlay. State=" + state + ". Texture field not found by reflection.";
        }

        return new PIC_UITextureInfo
        {
            index = index,
            score = 999,

            textureName = name,

            rect = checkRect,

            method = "Command_Toggle virtual overlay",

            source = sourceLine + " | ToggleState=" + state
        };
    }

    private static Texture FindToggleOverlayTexture(bool active)
    {
        string[] names = active
            ? new[]
            {
                "Verse.TexUI.CheckOn",
                "RimWorld.TexUI.CheckOn",
                "Verse.Widgets.CheckboxOnTex",
                "RimWorld.Widgets.CheckboxOnTex"
            }
            : new[]
            {
                "Verse.TexUI.CheckOff",
                "RimWorld.TexUI.CheckOff",
                "Verse.Widgets.CheckboxOffTex",
                "RimWorld.Widgets.CheckboxOffTex"
            };

        // Candidates are tried in order and the first non-null texture wins; the broad scan runs
        // only if all four fail.
        foreach (string fullFieldName in names)
        {
            Texture tex = GetStaticTextureByFullFieldName(fullFieldName);
            if (tex != null)
                return tex;
        }

        return FindTextureFieldByName(active);
    }

    private static Texture GetStaticTextureByFullFieldName(string fullFieldName)
    {
        if (string.IsNullOrEmpty(fullFieldName))
            return null;

        // Splits at the last dot, so "Verse.TexUI.CheckOn" gives type "Verse.TexUI" and field
        // "CheckOn". A name with no dot, a leading dot or a trailing dot is rejected.
        int lastDot = fullFieldName.LastIndexOf('.');
        if (lastDot <= 0 || lastDot >= fullFieldName.Length - 1)
            return null;

        string typeName = fullFieldName.Substring(0, lastDot);
        string fieldName = fullFieldName.Substring(lastDot + 1);

        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

        // The first assembly that declares the type with a static Texture field of that name ends
        // the search. It returns that field's value even if the value is null, and a read that
        // throws also returns null.
        for (int i = 0; i < assemblies.Length; i++)
        {
            Type type = null;

            try
            {
                type = assemblies[i].GetType(typeName);
            }
            catch
            {
            }

            if (type == null)
                continue;

            FieldInfo fi =
                type.GetField(
                    fieldName,
                    BindingFlags.Static |
                    BindingFlags.Public |
                    BindingFlags.NonPublic);

            if (fi == null)
                continue;

            if (!typeof(Texture).IsAssignableFrom(fi.FieldType))
                continue;

            try
            {
                return fi.GetValue(null) as Texture;
            }
            catch
            {
                return null;
            }
        }

        return null;
    }

    private static Texture FindTextureFieldByName(bool active)
    {
        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

        for (int i = 0; i < assemblies.Length; i++)
        {
            Type[] types;

            try
            {
                // GetTypes can throw for an assembly whose types fail to load; such an assembly is
                // skipped whole.
                types = assemblies[i].GetTypes();
            }
            catch
            {
                continue;
            }

            for (int j = 0; j < types.Length; j++)
            {
                Type type = types[j];
                if (type == null)
                    continue;

                string typeName = type.FullName ?? type.Name;

                // This filter is case-sensitive and keeps only types whose full name contains Tex
                // or Widget, which cuts down how many fields are read.
                if (!typeName.Contains("Tex") && !typeName.Contains("Widget"))
                    continue;

                FieldInfo[] fields =
                    type.GetFields(
                        BindingFlags.Static |
                        BindingFlags.Public |
                        BindingFlags.NonPublic);

                for (int k = 0; k < fields.Length; k++)
                {
                    FieldInfo fi = fields[k];

                    if (!typeof(Texture).IsAssignableFrom(fi.FieldType))
                        continue;

                    // Field names are lowered so matching ignores case. For example, a field named
                    // CheckboxOnTex becomes checkboxontex and matches checkboxon.
                    string lower = fi.Name.ToLowerInvariant();

                    bool match;

                    if (active)
                    {
                        match =
                            lower.Contains("checkon") ||
                            lower.Contains("checkboxon") ||
                            lower.Contains("toggleon");
                    }
                    else
                    {
                        match =
                            lower.Contains("checkoff") ||
                            lower.Contains("checkboxoff") ||
                            lower.Contains("toggleoff");
                    }

                    if (!match)
                        continue;

                    try
                    {
                        Texture tex = fi.GetValue(null) as Texture;
                        if (tex != null)
                        {
                            // The first non-null match is recorded under a StaticField=Type.Field
                            // source before it is returned; a field whose read throws is passed
                            // over.
                            PIC_TextureSourceDB.RecordTexture(
                                tex,
                                "StaticField=" + type.FullName + "." + fi.Name);
                            return tex;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        return null;
    }
}
