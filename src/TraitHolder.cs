/*
 * Three inspector lists that group trait assets by type, body and species; the class holds no
 * behaviour.
 */
using System.Collections.Generic;
using UnityEngine;

public class TraitHolder : MonoBehaviour
{

    [Header("MONSTER TYPE TRAITS")]
    public List<TraitBase> typeTraits = new List<TraitBase>();
    [Header("MONSTER BODY TRAITS")]
    public List<TraitBase> bodyTraits = new List<TraitBase>();
    [Header("MONSTER SPECIES TRAITS")]
    public List<TraitBase> speciesTraits = new List<TraitBase>();
    
}
