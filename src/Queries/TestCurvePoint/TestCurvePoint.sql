SELECT * FROM {0}TestCurvePoint WHERE ID = @testCurvePointID
