// Looks of the creature model (rex_cs): each value is an index into rex_cs.skin / rex_cs.eyes,
// and the LOD level is passed to LODGroup.ForceLOD, where -1 (Auto) leaves the choice by distance.
public enum skinselect
{
    Skin0,
    Skin1,
    Skin2
}

public enum eyesselect
{
    Eyes0,
    Eyes1,
    Eyes2
}

public enum lodselect
{
    Auto = -1,
    LOD0,
    LOD1,
    LOD2
}
