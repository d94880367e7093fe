/*
 * Replaces the materials on every MeshRenderer below this object, chosen by material name.
 * ChangeStyle rebuilds each renderer's material list slot by slot, so the slot count and order
 * stay the same and only the material in each slot changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AvatarStyle : MonoBehaviour
{
    public Material material1;
    public Material material2;
    public Material material3;

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ChangeStyle()
    {
        MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer meshRenderer in meshRenderers)
        {
            List<Material> materials = new List<Material>();
            foreach (Material material in meshRenderer.materials)
            {
                // "1" is tested before "2", so a name holding both, such as "Skin12", gets
                // material1; a name with neither gets material3.
                if(material.name.Contains("1"))
                {
                    materials.Add(material1);
                }
                else if(material.name.Contains("2"))
                {
                    materials.Add(material2);
                }
                else
                {
                    materials.Add(material3);
                }
            }
            meshRenderer.materials = materials.ToArray();
        }
    }
}
