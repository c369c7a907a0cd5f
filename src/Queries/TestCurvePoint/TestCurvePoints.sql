SELECT * FROM {0}TestCurvePoint
