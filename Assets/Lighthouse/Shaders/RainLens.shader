// Placeholder: the shader source is not in this repository.
Shader "Lighthouse/RainLens" { SubShader { Pass { Name "RainLens" } } }
