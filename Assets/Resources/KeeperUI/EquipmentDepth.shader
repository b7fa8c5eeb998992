// Placeholder: the shader source is not in this repository.
Shader "Keeper/EquipmentDepth" { SubShader { Pass { Name "EquipmentDepth" } } }
