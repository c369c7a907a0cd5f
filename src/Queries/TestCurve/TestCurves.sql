SELECT * FROM {0}TestCurve
