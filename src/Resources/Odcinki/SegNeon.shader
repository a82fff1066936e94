Shader "GarvoRia/SegNeon"
