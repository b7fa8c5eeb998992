// Placeholder: the shader source is not in this repository.
Shader "Lighthouse/Water" { SubShader { Pass { Name "Forward" } } }
