// Placeholder: the shader source is not in this repository.
Shader "Viewer/Lit" { SubShader { Pass { Name "Forward" } } }
