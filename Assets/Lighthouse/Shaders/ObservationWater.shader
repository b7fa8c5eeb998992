// Placeholder: the shader source is not in this repository.
Shader "Lighthouse/ObservationWater" { SubShader { Pass { Name "Decal" } } }
