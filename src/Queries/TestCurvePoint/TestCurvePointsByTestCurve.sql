SELECT * FROM {0}TestCurvePoint WHERE TestCurveID = @testCurveID
