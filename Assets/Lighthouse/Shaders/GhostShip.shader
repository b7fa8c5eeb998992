// Placeholder: the shader source is not in this repository.
Shader "Lighthouse/GhostShip" { SubShader { Pass { Name "Forward" } } }
