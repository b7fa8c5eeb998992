// Placeholder: the shader source is not in this repository.
Shader "Lighthouse/SignalLoss" { SubShader { Pass { Name "Copy" } Pass { Name "Interference" } } }
