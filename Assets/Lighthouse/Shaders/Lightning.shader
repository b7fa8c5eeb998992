// Placeholder: the shader source is not in this repository.
Shader "Lighthouse/Lightning" { SubShader { Pass { Name "Forward" } } }
