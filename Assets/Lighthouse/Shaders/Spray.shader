// Placeholder: the shader source is not in this repository.
Shader "Lighthouse/Spray" { SubShader { Pass { Name "Forward" } } }
