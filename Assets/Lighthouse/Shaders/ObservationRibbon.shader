// Placeholder: the shader source is not in this repository.
Shader "Lighthouse/ObservationRibbon" { SubShader { Pass { Name "Forward" } } }
