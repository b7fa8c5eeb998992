// Placeholder: the shader source is not in this repository.
Shader "Lighthouse/Foam" { SubShader { Pass { Name "Decal" } } }
