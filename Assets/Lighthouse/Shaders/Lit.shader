// Placeholder: the shader source is not in this repository.
Shader "Lighthouse/Lit" { SubShader { Pass { Name "Forward" } Pass { Name "DepthOnly" } } }
