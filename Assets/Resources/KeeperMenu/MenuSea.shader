// Placeholder: the shader source is not in this repository.
Shader "Keeper/MenuSea" { SubShader { Pass { Name "Copy" } Pass { Name "Sea" } } }
