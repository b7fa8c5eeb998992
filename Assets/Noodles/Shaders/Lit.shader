// Placeholder: the shader source is not in this repository.
Shader "HDRP/Lit" { SubShader { Pass { Name "Forward" } } }
