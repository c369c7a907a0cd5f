SELECT * FROM {0}TestCurve WHERE ID = @testCurveID
